using UnityEngine;

// A resource trait that stands for a generic resource (the tag's own resource type)
public class ResourceTagTrait : ResourceTrait
{
    [Header("Tag")]
    public ResourceType RelatedTagResource;
    public float genericResourceValue;

    public override Sprite SpecificIcon => RelatedTagResource != null ? RelatedTagResource.SpecificIcon : base.SpecificIcon;
}
