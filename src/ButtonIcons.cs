/*
 * Asset holding a list of sprites, created from the toolbar ScriptableObjects menu.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "ScriptableObjects/Container/Toolbar/ButtonIcons", order = 1)]
public class ButtonIcons : ScriptableObject
{
    public List<Sprite> icons;
}
