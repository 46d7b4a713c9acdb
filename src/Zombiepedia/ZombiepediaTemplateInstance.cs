/*
 * Holds a page template's settings: content prefab, side, number, content type and unit type. It
 * also holds two runtime slots that outside code sets: the spawned page and the content to apply.
 */
using UnityEngine;

public class ZombiepediaTemplateInstance : MonoBehaviour
{
	[SerializeField]
	private ZombiepediaPage content;
	/// <summary>
	/// Not serialized; stays null until assigned through SpawnedContent.
	/// </summary>
	private ZombiepediaPage spawnedContent;
	/// <summary>
	/// Not serialized; stays null until assigned through ContentToApply.
	/// </summary>
	private ZombiepediaPageContent contentToApply;
	[SerializeField]
	private bool leftPage = true;
	[SerializeField]
	private int pageNumber = 3;
	[SerializeField]
	private ZombiepediaPageContent.ContentType contentType = ZombiepediaPageContent.ContentType.Unit;
	[SerializeField]
	private CreatureTemplate.CreatureType unitType = CreatureTemplate.CreatureType.z_naked;

	public ZombiepediaPage Content
	{
		get
		{
			return content;
		}
	}

	public bool LeftPage
	{
		get
		{
			return leftPage;
		}
	}

	public int PageNumber
	{
		get
		{
			return pageNumber;
		}
	}

	public ZombiepediaPageContent.ContentType ContentType
	{
		get
		{
			return contentType;
		}
	}

	public CreatureTemplate.CreatureType UnitType
	{
		get
		{
			return unitType;
		}
		set
		{
			unitType = value;
		}
	}

	public ZombiepediaPage SpawnedContent
	{
		get
		{
			return spawnedContent;
		}
		set
		{
			spawnedContent = value;
		}
	}

	public ZombiepediaPageContent ContentToApply
	{
		get
		{
			return contentToApply;
		}
		set
		{
			contentToApply = value;
		}
	}
}
