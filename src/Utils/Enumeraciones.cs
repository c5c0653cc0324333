/*
 * Declares an internal static class with no members.
 */
namespace ModuloDescargas.Utils
{
    static class Enumeraciones
    {
    }
}
