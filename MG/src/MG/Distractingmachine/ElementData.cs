/*
 * Extends the conductor with a settable integer value for each element.
 */
namespace MG.Distractingmachine
{
    public class ElementData : ConductorBehaviour
    {
        private int _elementValue;

        public int ElementValue
        {
            get => _elementValue;
            set => _elementValue = value;
        }
    }
}
