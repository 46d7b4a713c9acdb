/*
 * Keeps one car-upgrade notification flag in a singleton, created when the type initializes. Its
 * constructor subscribes to the car-parts and paint managers, so their instances must already be
 * usable. Added parts or changed paints set the flag, HideCarsNotification clears it, and each
 * change raises CarsNotificationChanged. The flag is saved and loaded only through the server
 * saver and loader, and defaults to false.
 */
using SaveGame;
using System;

public class UpgradesAvailableController : ISaveable
{
	public event Action CarsNotificationChanged = () => { };

	public bool IsCarsNotificationActive { get; private set; }

	public static UpgradesAvailableController Instance { get { return instance; } }

	private static UpgradesAvailableController instance = new UpgradesAvailableController();
	
	private UpgradesAvailableController()
	{
		CarPartsManager.Instance.PartsChanged += OnCarPartsChanged;
		PaintManager.Instance.PaintsChanged += OnPaintsChanged;
	}
	
	public void Init()
	{

	}

	/// <summary>
	/// partsRemoved is ignored, so removing parts alone neither sets nor clears the flag.
	/// </summary>
	private void OnCarPartsChanged(bool partsAdded, bool partsRemoved)
	{
		if (partsAdded)
		{
			IsCarsNotificationActive = true;
			CarsNotificationChanged();
		}
	}

	private void OnPaintsChanged()
	{
		IsCarsNotificationActive = true;
		CarsNotificationChanged();
	}

	public void HideCarsNotification()
	{
		IsCarsNotificationActive = false;
		CarsNotificationChanged();
	}
	
	void ISaveable.OnSave(ISaver saverLocal, ISaver saverServer)
	{
		saverServer.SaveItem("UpgradesController.IsCarsNotificationActive", IsCarsNotificationActive);
	}

	void ISaveable.CleanupBeforeOnLoad()
	{
		
	}

	void ISaveable.OnLoad(ILoader loaderLocal, ILoader loaderServer)
	{
		// Loading sets the flag without raising CarsNotificationChanged, so listeners must read
		// IsCarsNotificationActive again after a load.
		IsCarsNotificationActive = loaderServer.LoadItem("UpgradesController.IsCarsNotificationActive", false);
	}
}
