// Stand-in for the Impact effects' MaterialType: tags a surface with the material hits play and show.
using UnityEngine;

public class MaterialType : MonoBehaviour
{
    public enum MaterialTypeEnum { Brick, Concrete, Rock, Wood, Metall, Dirt }

    public MaterialTypeEnum TypeOfMaterial;
}
