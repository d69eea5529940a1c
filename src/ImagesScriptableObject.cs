/*
 * Asset holding a list of textures, created from the testing ScriptableObjects menu.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "ScriptableObjects/Testing/Images", order = 1)]
public class ImagesScriptableObject : ScriptableObject
{
    public List<Texture> images;
}
