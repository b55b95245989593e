// Stand-in for host namespaces that the add-on imports but uses nothing from.
namespace Soneta.Business.Db
{
    internal static class Pusty
    {
    }
}

namespace Soneta.CRM
{
    internal static class Pusty
    {
    }
}

namespace Soneta.Kasa
{
    internal static class Pusty
    {
    }
}

namespace Soneta.Kasa.KB
{
    internal static class Pusty
    {
    }
}
