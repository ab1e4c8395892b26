/*
 * Enumerates IFC schema versions by name, with an extra IfcUnknown member.
 */
namespace Cad.PlugIns.IfcExport
{
    public enum IfcFileType
    {
        Ifc2X3,
        Ifc2X4,
        Ifc4,
        IfcUnknown
    };
}
