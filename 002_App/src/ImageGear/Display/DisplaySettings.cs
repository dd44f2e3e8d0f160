using System.ComponentModel;
using ImageGear.Core;

namespace ImageGear.Display
{
	/// <summary>
	/// Common part of the settings objects of a page display: raises PropertyChanged when a
	/// setting takes a new value.
	/// </summary>
	internal abstract class DisplaySetting : IImGearDisplayObject, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void Set<T>(ref T field, T value, string name)
		{
			if (Equals(field, value))
				return;
			field = value;
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		public abstract void InitToDefault();
		public abstract void CopyFrom(IImGearDisplayObject value);
	}

	/// <summary>
	/// Anti-aliasing of bitonal images: off by default, threshold 0.
	/// </summary>
	internal sealed class DisplayAntiAlias : DisplaySetting, IImGearAntiAlias
	{
		private ImGearAliasModes method;
		private int threshold;

		public ImGearAliasModes Method { get { return method; } set { Set(ref method, value, "Method"); } }
		public int Threshold { get { return threshold; } set { Set(ref threshold, value, "Threshold"); } }

		public override void InitToDefault()
		{
			Method = ImGearAliasModes.NONE;
			Threshold = 0;
		}

		public override void CopyFrom(IImGearDisplayObject value)
		{
			IImGearAntiAlias other = (IImGearAntiAlias)value;
			Method = other.Method;
			Threshold = other.Threshold;
		}
	}

	/// <summary>
	/// Anti-aliasing of colour images: off by default.
	/// </summary>
	internal sealed class DisplayColorAntiAlias : DisplaySetting, IImGearColorAntiAlias
	{
		private ImGearColorAliasModes method;

		public ImGearColorAliasModes Method { get { return method; } set { Set(ref method, value, "Method"); } }

		public override void InitToDefault()
		{
			Method = ImGearColorAliasModes.NONE;
		}

		public override void CopyFrom(IImGearDisplayObject value)
		{
			Method = ((IImGearColorAntiAlias)value).Method;
		}
	}

	/// <summary>
	/// Resampling of the image to the device: NONE takes the nearest pixel, BILINEAR blends.
	/// </summary>
	internal sealed class DisplayResample : DisplaySetting, IImGearResample
	{
		private ImGearResampleModes method;

		public ImGearResampleModes Method { get { return method; } set { Set(ref method, value, "Method"); } }

		public override void InitToDefault()
		{
			Method = ImGearResampleModes.NONE;
		}

		public override void CopyFrom(IImGearDisplayObject value)
		{
			Method = ((IImGearResample)value).Method;
		}
	}

	/// <summary>
	/// The background painted around or under the image: none by default, white.
	/// </summary>
	internal sealed class DisplayBackground : DisplaySetting, IImGearBackground
	{
		private ImGearBackgroundModes mode;
		// Boxed once, so changes made through the interface stay.
		private readonly IImGearRGBQuad color = new ImGearRGBQuad(255);

		public ImGearBackgroundModes Mode { get { return mode; } set { Set(ref mode, value, "Mode"); } }
		public IImGearRGBQuad Color { get { return color; } }

		public override void InitToDefault()
		{
			Mode = ImGearBackgroundModes.NONE;
			color.Red = color.Green = color.Blue = 255;
			color.Reserved = 0;
		}

		public override void CopyFrom(IImGearDisplayObject value)
		{
			IImGearBackground other = (IImGearBackground)value;
			Mode = other.Mode;
			color.Red = other.Color.Red;
			color.Green = other.Color.Green;
			color.Blue = other.Color.Blue;
			color.Reserved = other.Color.Reserved;
		}
	}

	/// <summary>
	/// Where the image sits in the device when it is smaller: top left by default.
	/// </summary>
	internal sealed class DisplayAlignment : DisplaySetting, IImGearAlignment
	{
		private ImGearAlignmentHModes horizontal;
		private ImGearAlignmentVModes vertical;

		public ImGearAlignmentHModes Horizontal { get { return horizontal; } set { Set(ref horizontal, value, "Horizontal"); } }
		public ImGearAlignmentVModes Vertical { get { return vertical; } set { Set(ref vertical, value, "Vertical"); } }

		public override void InitToDefault()
		{
			Horizontal = ImGearAlignmentHModes.LEFT;
			Vertical = ImGearAlignmentVModes.TOP;
		}

		public override void CopyFrom(IImGearDisplayObject value)
		{
			IImGearAlignment other = (IImGearAlignment)value;
			Horizontal = other.Horizontal;
			Vertical = other.Vertical;
		}
	}

	/// <summary>
	/// Vertical zoom over horizontal zoom. Fixed keeps that ratio when the image is fitted; by
	/// default it is fixed at 1.
	/// </summary>
	internal sealed class DisplayAspectRatio : DisplaySetting, IImGearAspectRatio
	{
		private bool isFixed;
		private double ratio;

		public bool Fixed { get { return isFixed; } set { Set(ref isFixed, value, "Fixed"); } }
		public double Value { get { return ratio; } set { Set(ref ratio, value, "Value"); } }

		public override void InitToDefault()
		{
			Fixed = true;
			Value = 1.0;
		}

		public override void CopyFrom(IImGearDisplayObject value)
		{
			IImGearAspectRatio other = (IImGearAspectRatio)value;
			Fixed = other.Fixed;
			Value = other.Value;
		}
	}

	/// <summary>
	/// The image area shown, the device area it is shown in and the device clip; an empty
	/// rectangle stands for the whole image, the view's client area and no clip. The image is
	/// fitted to the device by FitMode and placed by Alignment.
	/// </summary>
	internal sealed class DisplayLayout : DisplaySetting, IImGearLayout
	{
		// Boxed once, so changes made through the interface stay.
		private readonly IImGearRectangle imageRect = new ImGearRectangle();
		private readonly IImGearRectangle deviceRect = new ImGearRectangle();
		private readonly IImGearRectangle clipRect = new ImGearRectangle();
		private readonly DisplayAspectRatio aspectRatio = new DisplayAspectRatio();
		private readonly DisplayAlignment alignment = new DisplayAlignment();
		private ImGearFitModes fitMode;
		private bool useImageResolution;

		public DisplayLayout()
		{
			InitToDefault();
		}

		public IImGearRectangle ImageRect { get { return imageRect; } }
		public IImGearRectangle DeviceRect { get { return deviceRect; } }
		public IImGearRectangle ClipRect { get { return clipRect; } }
		public ImGearFitModes FitMode { get { return fitMode; } set { Set(ref fitMode, value, "FitMode"); } }
		public IImGearAspectRatio AspectRatio { get { return aspectRatio; } }
		public bool UseImageResolution { get { return useImageResolution; } set { Set(ref useImageResolution, value, "UseImageResolution"); } }
		public IImGearAlignment Alignment { get { return alignment; } }

		public override void InitToDefault()
		{
			imageRect.Empty();
			deviceRect.Empty();
			clipRect.Empty();
			FitMode = ImGearFitModes.FIT_TO_DEVICE;
			UseImageResolution = false;
			aspectRatio.InitToDefault();
			alignment.InitToDefault();
		}

		public override void CopyFrom(IImGearDisplayObject value)
		{
			IImGearLayout other = (IImGearLayout)value;
			imageRect.CopyFrom(other.ImageRect);
			deviceRect.CopyFrom(other.DeviceRect);
			clipRect.CopyFrom(other.ClipRect);
			FitMode = other.FitMode;
			UseImageResolution = other.UseImageResolution;
			aspectRatio.CopyFrom(other.AspectRatio);
			alignment.CopyFrom(other.Alignment);
		}
	}
}
