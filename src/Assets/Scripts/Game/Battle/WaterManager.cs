/*
 * Tracks two battle resources, water and rage, each capped at 100, and refills water by one unit
 * per interval while active. Each ResourceInfo clamps its own value and reports the change. The
 * manager subscribes to every ResourceInfo, so any change is re-raised as ResourcesChanged.
 * SetActive attaches the per-frame OnUpdated hook on first activation and pauses or resumes the
 * refill timer. The spend, add, compensate and bound methods all go through the clamping setter.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class WaterManager : IDisposable
{
    public static readonly int MaxWater = 100;
    public static readonly int MaxRage = 100;

	public enum Resource
	{
		Water,
		Rage,
	}

    private bool isStarted;
    private bool isActive;
    private float nextGainTime;
    private float timeInterval;
    private float inactiveTimeLeft;
    private Dictionary<Resource, ResourceInfo> resources;

    public event Action ResourcesChanged = () => { };

    public WaterManager(float waterPerSecond)
    {
        // A rate of 2 per second gives an interval of 0.5 s; the first gain comes one full
        // interval after the first activation.
        timeInterval = 1f / waterPerSecond;
        inactiveTimeLeft = timeInterval;
        resources = new Dictionary<Resource, ResourceInfo>
        {
            { Resource.Water, new ResourceInfo(this, MaxWater, Resource.Water, BattleParams.Instance.StartingManaResource) },
            { Resource.Rage, new ResourceInfo(this, MaxRage, Resource.Rage, 0) }
        };
    }

	public ResourceInfo Water
	{
		get { return resources[Resource.Water]; }
	}

	public ResourceInfo Rage
	{
		get { return resources[Resource.Rage]; }
	}

    public void Dispose()
    {
        Game.Instance.Updated -= OnUpdated;
        foreach (var res in Enum.GetValues(typeof(Resource)))
        {
            resources[(Resource)res].ResourceChanged -= OnResourcesChanged;
        }
    }

    public void SetActive(bool active)
    {
        if (isActive == active)
        {
            return;
        }

        isActive = active;
        if (active)
        {
            // The frame hook is attached only once; later deactivations only pause through
            // isActive, and Dispose removes the hook.
            if (!isStarted)
            {
                isStarted = true;
                Game.Instance.Updated += OnUpdated;
            }

            // Resumes with the time that was left at pause: deactivated 0.2 s before a gain and
            // reactivated at 10.0, the next gain comes at 10.2.
            nextGainTime = Time.fixedTime + inactiveTimeLeft;
        }
        else
        {
            inactiveTimeLeft = nextGainTime - Time.fixedTime; 
        }
    }

    private void OnUpdated()
    {
        if (!isActive)
        {
            return;
        }

        if (nextGainTime <= Time.fixedTime)
        {
            // Advancing from the scheduled time keeps gains on a fixed grid; after a long frame
            // only one unit is added per update, and the rest is caught up over later frames.
            nextGainTime += timeInterval;
			resources[Resource.Water].Resource++;
        }
    }

	public bool CanSpendResources(CreatureTemplate.CostInfo cost)
	{
		return resources[cost.Resource].CanSpendResource(cost.Amount);
	}

	public void SpendResources(CreatureTemplate.CostInfo cost)
	{
		resources[cost.Resource].Resource -= cost.Amount;
	}

	public void AddResources(CreatureTemplate.CostInfo cost)
	{
		resources[cost.Resource].Resource += cost.Amount;
	}

	public void AddResource(Resource resource, int amount)
	{
		resources[resource].Resource += amount;
	}

	public void CompensateResources(CreatureTemplate.CostInfo cost)
	{
		// Raises the amount to at least the cost, e.g. 3 water with a cost of 5 becomes 5.
		if (resources[cost.Resource].Resource < cost.Amount)
		{
			resources[cost.Resource].Resource = cost.Amount;
		}
	}

	public void BoundResources(CreatureTemplate.CostInfo cost)
	{
		if (resources[cost.Resource].Resource > cost.Amount)
		{
			resources[cost.Resource].Resource = cost.Amount;
		}
	}

	public void SetResourcesUnlimited(bool isUnlimited)
	{
        foreach(Resource resource in Enum.GetValues(typeof(Resource)))
        {
            resources[resource].IsResourceUnlimited = isUnlimited;
        }
	}

	public void RaiseResourcesChanged()
	{
		ResourcesChanged();
	}

    public void OnResourcesChanged(int delta)
    {
        ResourcesChanged();
    }

    public class ResourceInfo 
    {
        public event Action<int> ResourceChanged = (a) => { };
        private int resource, oldResource, maxValue;
        private bool isResourceUnlimited;
        private Resource type;

        public ResourceInfo(WaterManager manager, int maxValue, Resource type, int startingResource)
        {
            this.maxValue = maxValue;
            this.type = type;
            resource = oldResource = Mathf.Min(startingResource, maxValue);
            // Links this resource to the manager's ResourcesChanged; Dispose removes the link.
            ResourceChanged += manager.OnResourcesChanged;
        }

        public int Resource
        {
            get
            {
                return resource;
            }
            set
            {
                // While unlimited, any assigned value becomes the maximum, so spending leaves the
                // amount full; values above the maximum are clipped, e.g. 95 plus 10 becomes 100
                // with a reported delta of 5.
                if ((isResourceUnlimited) || (value > maxValue))
                {
                    value = maxValue;
                }
                   
                // An assignment that leaves the amount unchanged raises no event.
                if (resource == value)
                {
                    return;
                }

                oldResource = resource;
                resource = value;
                ResourceChanged(resource - oldResource);
            }
        }

        public bool IsResourceUnlimited
        {
            get
            {
                return isResourceUnlimited;
            }
            set
            {
                isResourceUnlimited = value;
                // Turning unlimited on fills the resource at once; turning it off keeps the
                // current amount.
                if (value == true)
                    Resource = maxValue;
            }
        }

        public int MaxValue
        {
            get
            {
                return maxValue;
            }
        }

        public Resource Type
        {
            get
            {
                return type;
            }
        }

        public bool CanSpendResource(int val)
        {
            // Compares only against zero, so spending the full amount is allowed.
            return resource - val >= 0;
        }
    }
}
