/*
 * Rebuilds one unit's ability buttons and relays their balloon requests. Refresh replaces every
 * child with one button per ability and forwards each button's RequestCloseBalloons through this
 * panel's event, while CloseBalloons closes the balloon on every button from the last Refresh.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UnitAbilitiesPanel : MonoBehaviour
{
    public event System.Action RequestCloseBalloons = delegate { };

    [SerializeField] private UnitAbilityButton buttonPrefab;

    private List<UnitAbilityButton> buttons = new List<UnitAbilityButton>();

    public void Refresh(CreatureTemplate.CreatureType unitId)
    {
        // Destroy only takes effect at the end of the frame, so the children stay in place while
        // this loop runs and counting up by index reaches every one.
        for (int i = 0; i < transform.childCount; i++)
        {
            Destroy(transform.GetChild(i).gameObject);
        }

        var abilities = UnitAbilitiesManager.Instance.GetAbilitiesForUnit(UnitsManager.Instance.GetCreature(unitId)).ToList();
        
        buttons.Clear();

        foreach (var ab in abilities)
        {
            var btn = Instantiate(buttonPrefab, transform, false);
            btn.Init(ab);
            btn.RequestCloseBalloons += RaiseRequstCloseBalloons;
            buttons.Add(btn);
        }
	}

    private void RaiseRequstCloseBalloons()
    {
        RequestCloseBalloons();
    }

    public void CloseBalloons()
    {
        foreach (var btn in buttons)
        {
            btn.CloseBalloonInfoMessage();
        }
    }
}
