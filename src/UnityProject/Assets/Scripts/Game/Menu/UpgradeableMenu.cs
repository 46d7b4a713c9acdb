/*
 * Drives a switch menu over an ordered list of items of type T: the current content shows the
 * selected item, and the two neighbor contents get the items just before and after it. A subclass
 * fills Essences and sets up the current content. WindowSwitchMenu calls InitContent after each
 * swap and uses CanMoveLeft and CanMoveRight to decide whether arrows, neighbor panels and
 * switches are allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeableMenu<T> : WindowSwitchMenu
    where T : IFormattable, IConvertible, IComparable
{ 
    /// <summary>
    /// Cleared on every Show and set only through SetNeedSyncOnHide, so it records whether anything
    /// during this showing asked for a sync.
    /// </summary>
    public bool NeedSyncOnHide { get; private set; }

    public ReservedItems<T> ReservedItems { get; protected set; }

    private T essenceId;
    private List<T> essences = new List<T>();

    protected UpgradeableContent<T> CurrentUpgradeableContent
    {
        get
        {
            return (UpgradeableContent<T>)this.CurrentContent;
        }
    }

    protected UpgradeableContent<T> LeftUpgradeableContent
    {
        get
        {
            return (UpgradeableContent<T>)LeftContent;
        }
    }
    
    protected UpgradeableContent<T> RightUpgradeableContent
    {
        get
        {
            return (UpgradeableContent<T>)RightContent;
        }
    }

    protected List<T> Essences
    {
        get
        {
            return essences;
        }
        set
        {
            essences = value;
        }
    }

    protected T EssenceId
    {
        get
        {
            return essenceId;
        }
        set
        {
            essenceId = value;
        }
    }

    public override void Show()
    {
        base.Show();

        this.NeedSyncOnHide = false;

        MenuManager.Instance.ShowBar(MenuManager.Bar.CoinsBar, true);
        MenuManager.Instance.ShowBar(MenuManager.Bar.BadgesBar, true);
    }

    public void SetNeedSyncOnHide()
    {
        this.NeedSyncOnHide = true;
    }

    protected void RefreshContent()
    {
        // Re-runs Init on the current content with the stored id and leaves the neighbors as they
        // are.
        CurrentUpgradeableContent.Init(this, essenceId);
    }

    protected override void InitContent()
    {
        UpgradeableContent<T> content = CurrentUpgradeableContent;
        UpgradeableContent<T> left = LeftUpgradeableContent;
        UpgradeableContent<T> right = RightUpgradeableContent;
        
        // After a swap the current content is a former neighbor, so its id becomes the selection.
        // Example with [A, B, C]: id B gives index 1, left gets A and right gets C; id A gives
        // index 0 and the left content is not re-initialized.
        essenceId = content.EssenceId;
        int index = essences.FindIndex(e => e.Equals(essenceId));

        if (index == -1)
        {
            // The message lists every id in the list, so a missing one is easy to spot.
            throw new System.Exception(string.Format("{0}.InitContent, item '{1}' not found in the list [{2}]", MenuName, essenceId, string.Join(" ", essences.Select(t => t.ToString()).ToArray())));
        }

        if (index > 0)
        {
            left.Init(this, essences[index - 1]);
        }

        if (index < essences.Count - 1)
        {
            right.Init(this, essences[index + 1]);
        }

        content.Init(this, essenceId);
    }

    protected override bool CanMoveLeft()
    {
        // Index 0 is the first item, so moving left is allowed only from the second item on.
        return this.Essences.IndexOf(this.EssenceId) > 0;
    }

    protected override bool CanMoveRight()
    {
        return this.Essences.IndexOf(this.EssenceId) < this.Essences.Count - 1;
    }
}
