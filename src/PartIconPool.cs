/*
 * Keeps reusable part and template buttons, found by id and created lazily. Once created, a button
 * stays in its list. Set moves a button under this pool's own transform. Get returns an existing
 * button where it is, and builds a new one under partRoot or templateRoot.
 */
using System.Collections.Generic;
using UnityEngine;

public class PartIconPool : MonoBehaviour 
{

    public Transform partRoot;
    public GameObject partPrefab;

    public Transform templateRoot;
    public GameObject templatePrefab;

    public List<PartButtonBuilder> parts = new List<PartButtonBuilder>();
    public List<TemplateButton> templates = new List<TemplateButton>();

    PartButtonBuilder CreatePartIcon(ShipObjectPlaceable part)
    {
        GameObject go = Instantiate(partPrefab);
        go.transform.SetParent(partRoot);


        PartButtonBuilder partButton = go.GetComponent<PartButtonBuilder>();
        partButton.icon.sprite = part.previewImage;
        partButton.id = part.ID;
        

        partButton.partRarity = part.partRarity;
        // A new icon always starts at amount 1, shown as "X 1".
        partButton.amount = 1;

        partButton.text.text = "X " + partButton.amount;

        partButton.toolTip.partID = part.ID;

        // Matches WeaponObject and its subclasses. Ammo weapons pass their max ammo negated in the
        // third SetColor slot. Other weapons pass the negated heat generation for their level in
        // the fourth.
        if (part.GetType() == typeof(WeaponObject) || part.GetType().IsSubclassOf(typeof(WeaponObject)))
        {
            WeaponObject w = (WeaponObject)part;
            if (w.weapontype == WeaponType.Ammo)
            {
                partButton.SetColor(part.Power,part.fuel, -w.maxAmmo,0, part.partName);
            }
            else
            {
                partButton.SetColor(part.Power, part.fuel, 0, -(int)GameData.shipClasses.GetStat(w.level, ShipClasses.StatModType.HeatWeaponGeneration), part.partName);
            }
        } else if (part.GetType() == typeof(HeatObject))
        {
            partButton.SetColor(part.Power, part.fuel, 0, 1, part.partName);
        }
        else
        {
            partButton.SetColor(part.Power, part.fuel, 0, 0, part.partName);
        }
        

        return partButton;
    }

    /// <summary>
    /// Linear search by id; a part with no icon yet gets one built from its asset.
    /// </summary>
    public PartButtonBuilder GetPart(int id)
    {
        for (int i = 0; i < parts.Count; i ++)
        {
            if (parts[i].id == id)
            {
                return parts[i];

            }
        }

        // The new button is appended, so it is the last entry.
        parts.Add(CreatePartIcon(Assets.GetShipObjectPlaceable(id)));
        return parts[parts.Count - 1];
    }

    /// <summary>
    /// Returns a button to the pool without removing it from parts, so GetPart can hand it out
    /// again.
    /// </summary>
    public void SetPart(PartButtonBuilder part)
    {
        part.transform.SetParent(transform);
    }


    /// <summary>
    /// Linear search by id; a template with no icon yet gets one built under templateRoot.
    /// </summary>
    public TemplateButton GetTemplate(int id)
    {
        for (int i = 0; i < templates.Count; i++)
        {
            if (templates[i].id == id)
            {
                return templates[i];

            }
        }

        TemplateButton templateButton = Instantiate(templatePrefab).GetComponent<TemplateButton>();
        templateButton.transform.SetParent(templateRoot);
        templateButton.id = id;
        templateButton.icon.sprite = Assets.shipTemplates[id].smallIcon;
        templateButton.toolTip.partID = id;
        templates.Add(templateButton);
        return templateButton;
    }

    public void SetTemplate(TemplateButton template)
    {
        template.transform.SetParent(transform);
    }
}
