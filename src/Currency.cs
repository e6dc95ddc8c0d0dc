/*
 * The two currencies a value can be counted in.
 */
namespace Teeth
{
    public enum Currency { Souls, Gold }
}
