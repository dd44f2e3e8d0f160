namespace ImageGear.Core
{
    /// <summary>
    /// Extremes found in one channel's look-up table: the input indices at which the table gives
    /// its smallest and its largest output.
    /// </summary>
    internal class ImGearChannelStatistics
    {
        private long m_min64;
        private long m_max64;

        /// <summary>
        /// Gets or sets the input index of the smallest output.
        /// </summary>
        public long Min64
        {
            get { return m_min64; }
            set { m_min64 = value; }
        }

        /// <summary>
        /// Gets or sets the input index of the largest output.
        /// </summary>
        public long Max64
        {
            get { return m_max64; }
            set { m_max64 = value; }
        }
    }
}
