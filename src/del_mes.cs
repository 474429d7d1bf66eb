/*
 * Namespace-level delegate taking a message string and an int selector.
 */
namespace WpfApp5
{
    delegate void del_mes(string mes_del, int select);
}
