/*
 * Records a property status as its property's UID plus its expires integer, in serializable form
 * built from the live status.
 */
using System;

[Serializable]
public class PropertyStatusSave
{
    public string property;
    public int expires;

    public PropertyStatusSave(PropertyStatus propertyStatus)
    {
        property = propertyStatus.property.GetUID();
        expires = propertyStatus.expires;
    }
}
