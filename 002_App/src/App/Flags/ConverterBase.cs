using System;

using ImageGear.Core;

namespace App.Flags {
	/// <summary>
	/// Converting processor
	/// </summary>
	internal abstract class ConverterBase {
		/// <summary>
		/// Returns if this converting processor works
		/// </summary>
		public abstract bool IsReady { get; }

        public abstract void SetEnabled(bool raw);
        public abstract ImGearPage ProcessPage(ImGearPage page);
        public abstract object ProcessObject(object source);
        /// <summary>
        /// Implementations receive the region's rectangle and orientation together with the source
        /// object.
        /// </summary>
        public abstract object TransformRegion(object source, ImGearRectangle rectangle, ImGearOrientationModes orientation);
    }
}
