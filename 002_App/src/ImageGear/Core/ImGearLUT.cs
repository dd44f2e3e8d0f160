namespace ImageGear.Core {
    using System;
    using System.ComponentModel;
    using ImageGear.Processing;

    /// <summary>
    /// Defines a look up table for converting data from input depth to output depth.
    /// </summary>
    public abstract class ImGearLUT : INotifyPropertyChanged, ICloneable {

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the depth (in bits) of the input entries it contains.
        /// </summary>
        public abstract int InputDepth { get;  }

        /// <summary>
        /// Gets the depth (in bits) of the output entries it contains.
        /// </summary>
        public abstract int OutputDepth { get; }

        /// <summary>
        /// Gets a value indicating whether the input data is unsigned or signed.
        /// </summary>
        public abstract bool InputIsSigned { get;  }

        /// <summary>
        /// Gets a value indicating whether the output data is unsigned or signed.
        /// </summary>
        public abstract bool OutputIsSigned{ get; }

        /// <summary>
        /// Indexer for the look up table.
        /// </summary>
        /// <param name="index">Index on the look up table.</param>
        /// <returns>
        /// The specfied element of the look up table.
        /// </returns>
        public abstract int this[int index] { get; set; }

        /// <summary>
        /// Indexer for the look up table.
        /// </summary>
        /// <param name="index">Index on the look up table.</param>
        /// <returns>
        /// The specfied element of the look up table.
        /// </returns>
        public abstract long this[long index] { get; set; }

        /// <summary>
        /// Creates and returns a copy of the current <see cref="ImGearLUT"/> object.
        /// </summary>
        public abstract ImGearLUT Clone();

        /// <summary>
        /// Concatenate this <see cref="ImGearLUT"/> with another <see cref="ImGearLUT"/>.
        /// </summary>
        /// <param name="lookupTable">The <see cref="ImGearLUT"/> with which the current <see cref="ImGearLUT"/> object is to be conatenated.</param>
        public abstract ImGearLUT Concatenate(ImGearLUT lookupTable);

        /// <summary>
        /// Copies the look up table from a ImGearLUT object.
        /// </summary>
        public abstract void CopyFrom(ImGearLUT lookupTable);

        /// <summary>
        /// Protected constructor.
        /// </summary>
        protected ImGearLUT() {}

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="name">
        /// The name of the changed property.
        /// </param>
        protected void OnPropertyChanged(string name) {
            // With no subscribers the event field is null, and invoking it directly would throw a
            // NullReferenceException.
            if (this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Returns the internal lookup table array.
        /// </summary>
        internal abstract Array GetRawData();

        /// <summary>
        /// The base class holds no table data, so each derived table must supply its own
        /// statistics.
        /// </summary>
        internal abstract ImGearChannelStatistics GetChannelStatistics();

        /// <summary>
        /// Creates and returns a copy of the current <see cref="ImGearLUT"/> object.
        /// </summary>
        object ICloneable.Clone() {
            // Explicit implementation is needed because the public Clone already takes the name
            // Clone() with the return type ImGearLUT. ICloneable callers get the same copy, and
            // derived classes implement only the typed Clone.
            return this.Clone();
        }
    }
}
