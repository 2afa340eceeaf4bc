/*
 * Eq gives named access to one filter's five coefficients, b0, b1, b2, a1 and a2, which are stored
 * flat inside a shared BaseObject. Filters are numbered from 1, and filter n owns the slots from
 * (n-1)*5 to (n-1)*5+4. For example, filter 3's a1 has index 4, so the offset is 10 and the slot
 * is 10+4-1 = 13.
 */
using RALBEVAN.RENNEDOR.Library_Objects.BaseObjects;

namespace RALBEVAN.RENNEDOR.Library_Objects.LibraryEntries
{
    public class Eq
    {

        private int _eqNumber;
        private BaseObject _compensationBase;

        public Eq(ref BaseObject compensationBase, int eqNumber)
        {
            _eqNumber = eqNumber;
            // Only the reference is kept, so every Eq built over the same BaseObject reads and
            // writes the same stored values.
            _compensationBase = compensationBase;
        }

        public double b0
        {
            get { return this.GetCoefficient(1); }
            set { this.SetCoefficient(1, value); }
        }
        public double b1
        {
            get { return this.GetCoefficient(2); }
            set { this.SetCoefficient(2, value); }
        }
        public double b2
        {
            get { return this.GetCoefficient(3); }
            set { this.SetCoefficient(3, value); }
        }
        public double a1
        {
            get { return this.GetCoefficient(4); }
            set { this.SetCoefficient(4, value); }
        }
        public double a2
        {
            get { return this.GetCoefficient(5); }
            set { this.SetCoefficient(5, value); }
        }

        private double GetCoefficient(int index)
        {
            int offset = (_eqNumber - 1) * 5;
            return _compensationBase.GetValue(offset + index - 1);
        }

        private void SetCoefficient(int index, double value)
        {
            int offset = (_eqNumber - 1) * 5;
            _compensationBase.SetValue(offset + index - 1, value);
        }

    }
}
