/*
 * Declares the marker attributes that attach Revit extensible-storage metadata to classes and
 * properties. Field names, unit ids, spec ids, descriptions, GUIDs and access ids are all kept as
 * plain strings, and none of them is checked here. The two class-level access attributes are the
 * only ones with behaviour. Each stores an access level with an optional vendor id or application
 * id, and applies them to a SchemaBuilder through SetAccessLevel. An application id is parsed into
 * a Guid only at that point, not when the attribute is built.
 */
using System;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Garriria.RevitPlugin.Utils.ExtStorage
{
    /// <summary>
    /// Holds the field name given to the constructor, for one property; AllowMultiple is false, so
    /// there is at most one per property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class RevitExtendedAlternateFieldnameAttribute : Attribute
    {
        public String RevitFieldname { get; set; }
        public RevitExtendedAlternateFieldnameAttribute(String fieldname) { this.RevitFieldname = fieldname; }

    }

    /// <summary>
    /// Stores only the unit id string passed in; nothing here checks it against Revit's unit ids.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class RevitExtendedDefaultDisplayUnitTypeAttribute : Attribute
    {
        public String DefaultDisplayUnitType { get; set; }
        public RevitExtendedDefaultDisplayUnitTypeAttribute(String unitId) { this.DefaultDisplayUnitType = unitId; }

    }
    /// <summary>
    /// Has no constructor argument, so Description is only set through a named argument in the
    /// attribute usage; it is valid on both classes and properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = false)]
    public class RevitExtendedDescriptionAttribute : Attribute
    {
        public String Description { get; set; }
        public RevitExtendedDescriptionAttribute() { }
    }

    /// <summary>
    /// Stores the spec id string unchanged; it is not resolved to a Revit type here.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class RevitExtendedUnitTypeAttribute : Attribute
    {
        public String SpecId { get; set; }
        public RevitExtendedUnitTypeAttribute(String specId) { this.SpecId = specId; }

    }

    /// <summary>
    /// Carries no data: whether a property has it is the whole signal.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class RevitExtendedIgnoreFieldAttribute : Attribute
    {
        public RevitExtendedIgnoreFieldAttribute() { }
    }

    /// <summary>
    /// The GUID is kept as a string and is not parsed here, so a malformed value only fails where
    /// it is later converted.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class RevitExtendedObjectAttribute : Attribute
    {
        public String GUID { get; set; }
        public String Name { get; set; }
        public String Description { get; set; }
        public RevitExtendedObjectAttribute(String name, String description, String guid)
        {
            this.Name = name;
            this.Description = description;
            this.GUID = guid;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class RevitExtendedObjectReadAccessAttribute : Attribute
    {
        public String VendorId { get; set; }
        public String ApplicationId { get; set; }
        public AccessLevel AccessLevel { get; set; }

        /// <summary>
        /// Leaves VendorId and ApplicationId null, so SetAccessLevel only sets the level.
        /// </summary>
        public RevitExtendedObjectReadAccessAttribute(AccessLevel accesslevel)
        {
            this.AccessLevel = accesslevel;
        }

        /// <summary>
        /// Sends the id to the property that matches the level: ApplicationId for Application,
        /// VendorId for Vendor, and nowhere for Public, where it is dropped. Any other enum value
        /// throws NotImplementedException.
        /// </summary>
        public RevitExtendedObjectReadAccessAttribute(AccessLevel accessLevel, String vendorOrAppId)
        {
            switch (accessLevel)
            {
                case AccessLevel.Application:
                    this.ApplicationId = vendorOrAppId;
                    this.AccessLevel = accessLevel;
                    break;
                case AccessLevel.Vendor:
                    this.VendorId = vendorOrAppId;
                    this.AccessLevel = accessLevel;
                    break;
                case AccessLevel.Public:
                    this.AccessLevel = accessLevel;
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Sets the read level first, then the vendor id and the application GUID only when they
        /// are not blank. For example, (Vendor, "ABC") leads to SetReadAccessLevel(Vendor) and
        /// SetVendorId("ABC"). An ApplicationId that is not a valid GUID makes new Guid throw
        /// FormatException.
        /// </summary>
        public void SetAccessLevel(SchemaBuilder sb)
        {
            sb.SetReadAccessLevel(this.AccessLevel);

            if (!string.IsNullOrWhiteSpace(this.VendorId))
                sb.SetVendorId(this.VendorId);

            if (!string.IsNullOrWhiteSpace(this.ApplicationId))
                sb.SetApplicationGUID(new Guid(this.ApplicationId));
        }
    }

    /// <summary>
    /// Mirrors the read-access attribute in every way, but sets the write level on the builder.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class RevitExtendedObjectWriteAccessAttribute : Attribute
    {
        public String VendorId { get; set; }
        public String ApplicationId { get; set; }
        public AccessLevel AccessLevel { get; set; }

        public RevitExtendedObjectWriteAccessAttribute(AccessLevel accesslevel)
        {
            this.AccessLevel = accesslevel;
        }

        public RevitExtendedObjectWriteAccessAttribute(AccessLevel accessLevel, String vendorOrAppId)
        {
            switch (accessLevel)
            {
                case AccessLevel.Application:
                    this.ApplicationId = vendorOrAppId;
                    this.AccessLevel = accessLevel;
                    break;
                case AccessLevel.Vendor:
                    this.VendorId = vendorOrAppId;
                    this.AccessLevel = accessLevel;
                    break;
                case AccessLevel.Public:
                    this.AccessLevel = accessLevel;
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Same order as the read variant: level first, then vendor id and application GUID only
        /// when they are not blank.
        /// </summary>
        public void SetAccessLevel(SchemaBuilder sb)
        {
            sb.SetWriteAccessLevel(this.AccessLevel);

            if (!string.IsNullOrWhiteSpace(this.VendorId))
                sb.SetVendorId(this.VendorId);

            if (!string.IsNullOrWhiteSpace(this.ApplicationId))
                sb.SetApplicationGUID(new Guid(this.ApplicationId));
        }
    }
}
