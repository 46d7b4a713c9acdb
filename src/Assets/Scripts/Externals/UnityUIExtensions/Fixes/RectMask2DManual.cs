#pragma warning disable 1591
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using PRILEVIO.UnityEngine.UI;
using System.Reflection;

namespace UnityEngine.UI
{
	[ExecuteInEditMode]
	[DisallowMultipleComponent]
	[RequireComponent(typeof(RectTransform))]
	[AddComponentMenu("UI/Rect Mask 2D Manual", 14)]
	public class RectMask2DManual : RectMask2D
	{
		[SerializeField]
		private RectTransform maskRect = null;
		readonly Vector3[] maskWorldCorners = new Vector3[4];


		/* Reflection members */
		private HashSet<IClippable> clipTargets = null;

		      
		#region fields via reflection

		HashSet<IClippable> ClipTargets
		{
			get
			{
				if( clipTargets == null )
				{
					var objValue = ((System.Reflection.FieldInfo)(GetType().BaseType.GetField( "m_ClipTargets", System.Reflection.BindingFlags.NonPublic |System.Reflection.BindingFlags.Instance)) ).GetValue(this);
					clipTargets = (HashSet<IClippable>)objValue;
				}
				return clipTargets;
			}
		}

		FieldInfo fieldShouldRecalculateClipRects;
		FieldInfo Field_m_ShouldRecalculateClipRects
		{
			get
			{
				return fieldShouldRecalculateClipRects ?? ( fieldShouldRecalculateClipRects = GetType().BaseType.GetField( "m_ShouldRecalculateClipRects", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance ) );
			}
		}

		FieldInfo fieldClippers;
		FieldInfo Field_m_Clippers
		{
			get
			{
				return fieldClippers ?? ( fieldClippers = GetType().BaseType.GetField( "m_Clippers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance ) );
			}
		}

		FieldInfo fieldLastClipRectCanvasSpace;
		FieldInfo Field_m_LastClipRectCanvasSpace
		{
			get
			{
				return fieldLastClipRectCanvasSpace ?? ( fieldLastClipRectCanvasSpace = GetType().BaseType.GetField( "m_LastClipRectCanvasSpace", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance ) );
			}
		}

		FieldInfo fieldLastValidClipRect;
		FieldInfo Field_m_LastValidClipRect
		{
			get
			{
				return fieldLastValidClipRect ?? ( fieldLastValidClipRect = GetType().BaseType.GetField( "m_LastValidClipRect", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance ) );
			}
		}

		FieldInfo fieldForceClip;
		FieldInfo Field_m_ForceClip
		{
			get
			{
				return fieldForceClip ?? ( fieldForceClip = GetType().BaseType.GetField( "m_ForceClip", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance ) );
			}
		}

		Rect ManualMaskCanvasRect //this value used in FindCullAndClipWorldRect
		{
			get
			{
				var c = default(Canvas);
				var tmpCanvases = PRILEVIO.UnityEngine.UI.ListPool<Canvas>.Get();
				gameObject.GetComponentsInParent( false, tmpCanvases );
				if( tmpCanvases.Count > 0 ) c = tmpCanvases[tmpCanvases.Count - 1];
				PRILEVIO.UnityEngine.UI.ListPool<Canvas>.Release( tmpCanvases );
				return GetCanvasRect( c );
			}
		}

		static Rect FindCullAndClipWorldRect(List<RectMask2D> rectMaskParents, out bool validRect)
		{
			if (rectMaskParents.Count == 0)
			{
				validRect = false;
				return new Rect();
			}

			// Start the cull rect from the first item in the list
			Rect cullRect = GetCanvasRect( rectMaskParents[ 0 ] );

			// Given that all the rect masks are axis aligned, we can interesect all the rects together to find the clip rect that is within all of them, which will be our rect for clipping with
			// We could project all the rects up into world space before intersecting them to ensure the rects are in the same space, as theoretically, parent rect masks could have different local to world conversions
			// But this is an edge case with regards to rect masking.
			for( int i = 1; i < rectMaskParents.Count; ++i )
				cullRect = RectIntersect( cullRect, GetCanvasRect( rectMaskParents[ i ] ) );

			// We know that the final clipping rect will be the overlaps of all the rect masks. If there's no overlap, then there'll be no clipping rect that we can use
			// In this case, all of the clippables contained within these rect masks should be completely culled
			bool isEmpty = (cullRect.width <= 0f || cullRect.height <= 0f);
			if (isEmpty)
			{
				validRect = false;
				return new Rect();
			}
			
			{
			Vector3 clipRectTL = new Vector3(cullRect.x, cullRect.y, 0f);
			Vector3 clipRectBR = new Vector3(cullRect.x+ cullRect.width, cullRect.y + cullRect.height, 0f);
				
			validRect = true;
			return new Rect( clipRectTL.x, clipRectTL.y, clipRectBR.x - clipRectTL.x, clipRectBR.y - clipRectTL.y );
			}
		}

		static Rect GetCanvasRect( RectMask2D mask )
		{
			RectMask2DManual manualMask = mask as RectMask2DManual;
			return manualMask != null ? manualMask.ManualMaskCanvasRect : mask.canvasRect;
		}
		
		public override void PerformClipping()
		{
			if( Get_m_ShouldRecalculateClipRects() )
			{
				MaskUtilities.GetRectMasksForClip( this, Get_m_Clippers() );
				Set_m_ShouldRecalculateClipRects( false );
			}
			
			// Get the compound rects from all the rect masks that this clipper is underneath, so we can clip them individually
			bool validRect = true;
			Rect clipRect = FindCullAndClipWorldRect( Get_m_Clippers(), out validRect );
			
			if( clipRect != Get_m_LastClipRectCanvasSpace() || Get_m_ForceClip() )
			{
				foreach( IClippable clipTarget in ClipTargets )
				{
					clipTarget.SetClipRect( clipRect, validRect );
				}
				
				Set_m_LastClipRectCanvasSpace( clipRect );
				Set_m_LastValidClipRect( validRect );
			}
			// Clip all the clippables, so they get the final clipping recta applied to them in the shaders
			Rect lastClipRectCanvasSpace = Get_m_LastClipRectCanvasSpace();
			bool lastValidClipRect = Get_m_LastValidClipRect();
			foreach( IClippable clipTarget in ClipTargets )
				clipTarget.Cull( lastClipRectCanvasSpace, lastValidClipRect );
		}
		
		bool Get_m_ShouldRecalculateClipRects()
		{
			return (bool)Field_m_ShouldRecalculateClipRects.GetValue(this);
		}
		void Set_m_ShouldRecalculateClipRects(bool value)
		{
			Field_m_ShouldRecalculateClipRects.SetValue(this,value);
		}
		List<RectMask2D> Get_m_Clippers()
		{
			return (List<RectMask2D>)Field_m_Clippers.GetValue(this);
		}
		Rect Get_m_LastClipRectCanvasSpace()
		{
			return (Rect)Field_m_LastClipRectCanvasSpace.GetValue(this);
		}
		bool Get_m_LastValidClipRect()
		{
			return (bool)Field_m_LastValidClipRect.GetValue(this);
		}
		void Set_m_LastValidClipRect(bool value)
		{
			Field_m_LastValidClipRect.SetValue(this,value);
		}
		void Set_m_LastClipRectCanvasSpace(Rect value)
		{
			Field_m_LastClipRectCanvasSpace.SetValue(this,value);
		}
		bool Get_m_ForceClip()
		{
			return (bool)Field_m_ForceClip.GetValue(this);
		}

		#endregion

		Rect GetCanvasRect(Canvas c)
		{
			if (c == null)
			return new Rect();

			if (maskRect != null)
			{
				maskRect.GetWorldCorners(maskWorldCorners);

				Transform transform = c.GetComponent<Transform>();
				for (int i = 0; i < 4; ++i)
				{
					maskWorldCorners[i] = transform.InverseTransformPoint(maskWorldCorners[i]);
				}

				return new Rect(
					maskWorldCorners[0].x,
					maskWorldCorners[0].y,
					maskWorldCorners[2].x - maskWorldCorners[0].x,
					maskWorldCorners[2].y - maskWorldCorners[0].y);
			}
			else
			{
				return new Rect(float.MinValue / 2f, float.MinValue / 2f, float.MaxValue, float.MaxValue);
			}
		}
		
		static Rect RectIntersect(Rect a, Rect b)
		{
			float xMin = Mathf.Max(a.x, b.x), xMax = Mathf.Min(a.x + a.width, b.x + b.width);
			if (xMax < xMin)
				return new Rect(0f, 0f, 0f, 0f); // Empty rect

			float yMin = Mathf.Max(a.y, b.y), yMax = Mathf.Min(a.y + a.height, b.y + b.height);
			if (yMax < yMin)
				return new Rect(0f, 0f, 0f, 0f); // Empty rect

			return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
		}
	}
}
