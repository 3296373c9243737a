/*
 * A two-valued sign, Plus or Minus; Plus is the default zero value.
 */
namespace MG.Doorbreaking
{
    public enum Sign { Plus, Minus }
}
