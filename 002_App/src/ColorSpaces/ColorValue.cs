using System;
namespace ChangeNotification
{
    /// <summary>
    /// The three colour channels of one pixel as real numbers, with the steps the conversions
    /// apply to all three at once.
    /// </summary>
    internal sealed class ColorValue
    {
        public double First;
        public double Second;
        public double Third;

        /// <summary>
        /// Brings values of 0..highest to 0..1.
        /// </summary>
        public void Normalize(double highest)
        {
            this.First /= highest;
            this.Second /= highest;
            this.Third /= highest;
        }

        /// <summary>
        /// Brings values of 0..1 to 0..highest.
        /// </summary>
        public void Scale(double highest)
        {
            this.First *= highest;
            this.Second *= highest;
            this.Third *= highest;
        }

        public void DivideBy(double first, double second, double third)
        {
            this.First /= first;
            this.Second /= second;
            this.Third /= third;
        }

        public void MultiplyBy(double first, double second, double third)
        {
            this.First *= first;
            this.Second *= second;
            this.Third *= third;
        }

        public void AddOffsets(double first, double second, double third)
        {
            this.First += first;
            this.Second += second;
            this.Third += third;
        }

        public void SubtractOffsets(double first, double second, double third)
        {
            this.First -= first;
            this.Second -= second;
            this.Third -= third;
        }

        /// <summary>
        /// Keeps each value inside minimum..maximum.
        /// </summary>
        public void Clamp(double minimum, double maximum)
        {
            this.First = Math.Max(minimum, Math.Min(maximum, this.First));
            this.Second = Math.Max(minimum, Math.Min(maximum, this.Second));
            this.Third = Math.Max(minimum, Math.Min(maximum, this.Third));
        }
    }
}
