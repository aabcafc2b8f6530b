// Stand-in for Nevron.System (chart renderer's base library): the general enumerations the charts name.
namespace Nevron
{
    public enum VertAlign { Top }
}
