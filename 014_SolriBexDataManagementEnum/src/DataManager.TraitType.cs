namespace SolriBex.DataManagement.Enum
{
    public enum TraitType
    {
        /// <summary>
        /// _Undefined is 0 and the default. Near-duplicates such as Clothes and Clothing, Shoes and
        /// Shoe, or Accessory and Accessories are distinct values. Members from Gender onward are
        /// appended, so append new traits after Face_Expression.
        /// </summary>
        _Undefined,
        Background,
        Body,
        Chicken,
        Clothes,
        Clothing,
        Default,
        Ear,
        Eyes,
        EyesColor,
        Earring,
        Face,
        Fur,
        FX,
        Hair,
        Hat,
        Head,
        Headgear,
        InnerDress,
        Left_Flipper,
        Legendary,
        Mouth,
        Neck,
        Offhand,
        Pants,
        Pudgy_Knight,
        Right_Flipper,
        Shoes,
        Skin,
        SkinColor,
        Special,
        Type,
        Gender,
        Subtype,
        Domain,    
        Accessory,
        Accessories,
        Animal,
        Fabric,
        Shoe,
        Hand,
        Eyebrows,
        Tattoo,
        FaceAccessories,
        Nose,
        Outfit,
        Special_Effect,
        Face_Expression
    }
}
