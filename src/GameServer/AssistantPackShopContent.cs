/*
 * Base for shop content prefabs: Awake builds an APshopContentController from the serialized info,
 * and enable and disable are forwarded to it. ShopContent_relation pairs a ContentType with a
 * content prefab for lookup by the shop menu.
 */
using UnityEngine;

public class AssistantPackShopContent : MonoBehaviour
{
	protected APshopContentController ContentController { get; set; }
	protected APshopContentController.InitInfo InitInfo => info;

	[SerializeField] private APshopContentController.InitInfo info;

	/// <summary>
	/// Unity runs Awake before the first OnEnable, so ContentController exists by the time it is
	/// enabled.
	/// </summary>
	protected virtual void Awake()
	{
		ContentController = new APshopContentController();
		ContentController.Init(InitInfo);
	}

	protected virtual void OnEnable()
	{
		ContentController.Enabled();
	}

	protected virtual void OnDisable()
	{
		ContentController.Disabled();
	}

	/// <summary>
	/// The shop menu calls this before scrolling the content away; it does nothing unless a
	/// subclass overrides it.
	/// </summary>
	public virtual void PrepareToHide()
	{
	}

	public enum ContentType
	{
		none,
		starterPack,
		swatShopBundle,
		circusShopBundle,
		coinsShopBundle
	}

	[System.Serializable]
	public class ShopContent_relation
	{
		[SerializeField] private ContentType contentType;
		[SerializeField] private AssistantPackShopContent content;

		/// <summary>
		/// Type of assistant pack shop content presents
		/// </summary>
		public ContentType ContentType => contentType;

		/// <summary>
		/// Game object with logic
		/// </summary>
		public AssistantPackShopContent Content => content;
	}
}
