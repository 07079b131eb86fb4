/*
 * Resolves folder and object UUIDs with a PUT to /usm-json/resolveIDs. The body is the ResolveID
 * serialized by JsonFx.
 */
namespace ZenneNor.Public.Ajax.USM
{
    using ZenneNor.Public.Ajax;
    using System.Collections.Generic;

    public class UUIDResolveRequest : BaseRequest<UUIDResolveResponse>
    {
        public ResolveID ResolveID { get; set; }

        public UUIDResolveRequest(ResolveID resolveid)
        {
            this.ResolveID = resolveid;
        }

        public override RequestMethod Method
        {
            get
            {
                return RequestMethod.Put;
            }
        }

        public override string RelativeURL
        {
            get
            {
                return "/usm-json/resolveIDs";
            }
        }

        public override List<Parameter> URLParameters
        {
            get
            {
                return new List<Parameter>();
            }
        }

        public override string PutData
        {
            get
            {
                // A missing User or Password is filled in from Settings before serializing. This
                // writes into the ResolveID object itself, so the values stay on it afterwards.
                // Settings must be initialized first, or the fields stay null. A null ResolveID
                // skips the filling and goes to the serializer as it is.
                if (this.ResolveID != null)
                {
                    if (this.ResolveID.User == null)
                    {
                        this.ResolveID.User = Settings.Username;
                    }
                    if (this.ResolveID.Password == null)
                    {
                        this.ResolveID.Password = Settings.Password;
                    }
                }
                return JsonFx.Json.JsonWriter.Serialize(this.ResolveID);
            }
        }
    }
}
