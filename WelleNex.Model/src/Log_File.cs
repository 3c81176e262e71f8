/*
 * Log categories with fixed integer values zero through three.
 */
namespace WelleNex.Model
{
    public enum Log_File
    {
        Warning=0,
        Error=1,
        Debug=2,
        SQL=3
    }
}
