/*
 * Declares the serialization formats and the interface tying an entity to its database and JSON
 * output.
 */
using Newtonsoft.Json.Linq;

namespace ZenviNia.Ifc
{
    public enum FormatIfcSerialization
    {
        STEP,
        XML,
        JSON,
    }

    public interface IBaseClassIfc : ZenviNia.STEP.ISTEPEntity
    {
        DatabaseIfc ModelContext { get; }
        JObject getJson(BaseClassIfc host, BaseClassIfc.SetJsonOptions options);
    }
}
