/*
 * Stores an image's X and Y resolution as integer numerator/denominator pairs with a units tag,
 * and rescales them in place when the units change. The constructors fill the fields from a units
 * value alone, from explicit values, or from another IImGearResolution, and the properties read
 * and write the fields directly. ConvertUnits first sets zero denominators to 1 and shrinks large
 * values, then turns an aspect-ratio value into a 72-based one if needed, and finally multiplies
 * each pair by a unit factor. This is a struct, so calling ConvertUnits on a copy leaves the
 * original unchanged.
 */
using System;

namespace ImageGear.Core
{
	/// <summary>
	/// Resolution of an image, given as rational X and Y values with their units.
	/// </summary>
	public struct ImGearResolution: IImGearResolution
	{

		#region Construction

		/// <summary>
		/// The ImGearResolution constructor that takes only units.
		/// </summary>
		/// <param name="units">One of the ImGearResolutionUnits enums.</param>
		public ImGearResolution(ImGearResolutionUnits units)
		{
			// Resolution starts at 0 in both axes, with denominators of 1 so that the later
			// divisions in ConvertUnits have a nonzero divisor.
			_units = units;
			_numeratorX = _numeratorY = 0;
			_denominatorX = _denominatorY = 1;
		}
				
		/// <summary>
		/// The ImGearResolution constructor that takes all the possible values.
		/// </summary>
		/// <param name="numeratorX">The numerator of the X coordinate.</param>
		/// <param name="denominatorX">The denominator of the X coordinate.</param>
		/// <param name="numeratorY">The numerator of the Y coordinate.</param>
		/// <param name="denominatorY">The denominator of the Y coordinate.</param>
		/// <param name="units">One of the ImGearResolutionUnits enums.</param>
		public ImGearResolution(
			int numeratorX, 
			int denominatorX, 
			int numeratorY, 
			int denominatorY, 
			ImGearResolutionUnits units)
		{	
			// Values are stored without checks; a zero denominator is accepted here and only
			// replaced with 1 when ConvertUnits runs.
			_units = units;
			_numeratorX = numeratorX;
			_denominatorX = denominatorX;
			_numeratorY = numeratorY;
			_denominatorY = denominatorY;
		}

		/// <summary>
		/// Copies all five values from any IImGearResolution implementation into this struct.
		/// </summary>
		internal ImGearResolution(IImGearResolution res)
		{
			_units = res.Units;
			_numeratorX = res.XNumerator;
			_denominatorX = res.XDenominator;
			_numeratorY = res.YNumerator;
			_denominatorY = res.YDenominator;
		}

		#endregion Construction

		#region Public

		/// <summary>
		/// The X numerator.
		/// </summary>
		public Int32 XNumerator
		{
			get
			{
				return _numeratorX;
			}
			set
			{
				_numeratorX = value;
			}
		}


		/// <summary>
		/// The X denominator.
		/// </summary>
		public Int32 XDenominator
		{
			get
			{
				return _denominatorX;
			}
			set
			{
				_denominatorX = value;
			}
		}


		/// <summary>
		/// The Y numerator.
		/// </summary>
		public Int32 YNumerator
		{
			get
			{
				return _numeratorY;
			}
			set
			{
				_numeratorY = value;
			}
		}


		/// <summary>
		/// The Y denominator.
		/// </summary>
		public Int32 YDenominator
		{
			get
			{
				return _denominatorY;
			}
			// Zero is accepted here as well; ConvertUnits later treats a zero denominator as 1.
			set
			{
				_denominatorY = value;
			}
		}


		/// <summary>
		/// The specified set units.
		/// </summary>
		public ImGearResolutionUnits Units
		{
			get
			{
				return _units;
			}
			set
			{
				_units = value;
			}
		}


		/// <summary>
		/// Converts one units to another.
		/// </summary>
		/// <param name="newUnits">The new units.</param>
		public void ConvertUnits(ImGearResolutionUnits newUnits)
		{
			// error check
			if (_denominatorX == 0)
			{
				// A value stored as 300/0 is then read as 300/1 by every division below.
				_denominatorX = 1;
			}
			if (_denominatorY == 0)
			{
				_denominatorY = 1;
			}

			// make sure we don't overflow. get the numerator between 1 and 50,000
			if (_numeratorX > 50000)
			{
				// The value is collapsed to a rounded whole number over 1, for example 60000/100
				// becomes 600/1.
				_numeratorX = (int)(((double)_numeratorX / _denominatorX) + .5);
				_denominatorX = 1;
			}
			else if (_denominatorX > 50000)
			{
				// A large denominator is collapsed the same way, for example 100000/60000 rounds
				// 1.667 to 2/1.
				_numeratorX = (int)(((double)_numeratorX / _denominatorX) + .5);
				_denominatorX = 1;
			}

			// do Y as well
			if (_numeratorY > 50000)
			{
				_numeratorY = (int)(((double)_numeratorY / _denominatorY) + .5);
				_denominatorY = 1;
			}
			else if (_denominatorY > 50000)
			{
				_numeratorY = (int)(((double)_numeratorY / _denominatorY) + .5);
				_denominatorY = 1;
			}

			// no absolute units requested, only the units change
			if ((int)newUnits == 0)
			{
				// When newUnits casts to 0, the values are kept as they are and only the tag
				// changes.
				_units = newUnits;
				return;
			}
	
			// see if they are equal
			if (_units == newUnits)
				return;
			
			// see if we are doing aspect ratio; turn it into a 72 dpi based resolution
			if ((int)_units == 0)
			{
				// If either numerator is 0 the ratio can't be formed, so both axes are set to 0/1.
				if (XNumerator == 0 || YNumerator == 0)
				{
					_numeratorX = 0;
					_denominatorX = 1;
					_numeratorY = 0;
					_denominatorY = 1;
				}
				else
				{
					// X keeps its ratio to Y and Y is fixed at 72, for example X=2/1, Y=1/1 gives
					// 144000000/1000000 and 72000000/1000000, or 144 and 72.
					_numeratorX = (int)(72000000 * ((double)_numeratorX / _denominatorX) / (_numeratorY / (double)_denominatorY));
					_denominatorX = 1000000;
					_numeratorY = 72000000;
					_denominatorY = 1000000;
				}
			}

			// The outer switch picks the target units and the inner switch the current ones. Each
			// case scales a dots-per-unit value by rational factors, NO_ABS is handled like INCHES
			// on both sides, and units that match no case leave the values unchanged.
			switch (newUnits)
			{
				case ImGearResolutionUnits.NO_ABS:
				case ImGearResolutionUnits.INCHES:
					switch (_units)
					{
						case ImGearResolutionUnits.NO_ABS:
						case ImGearResolutionUnits.INCHES:
							break;
						case ImGearResolutionUnits.METERS:
							// 100/3937 is about 0.0254 meters per inch, so 11811/1 per meter
							// becomes 1181100/39370, about 300 per inch.
							_numeratorX *= 100;
							_denominatorX *= 3937;
							_numeratorY *= 100;
							_denominatorY *= 3937;
							break;
						case ImGearResolutionUnits.CENTIMETERS:
							// One inch is 2.54 cm, so 118/1 per cm becomes 29972/100, about 300
							// per inch.
							_numeratorX *= 254;
							_denominatorX *= 100;
							_numeratorY *= 254;
							_denominatorY *= 100;
							break;
						case ImGearResolutionUnits.TEN_INCHES:
							// A count per ten inches is divided by 10, so 3000 becomes 3000/10, or
							// 300 per inch.
							_denominatorX *= 10;
							_denominatorY *= 10;
							break;
						case ImGearResolutionUnits.TEN_CENTIMETERS:
							_numeratorX *= 254;
							_denominatorX *= 1000;
							_numeratorY *= 254;
							_denominatorY *= 1000;
							break;
						default:
							break;
					}
					break;

				case ImGearResolutionUnits.METERS:
					switch (_units)
					{
						case ImGearResolutionUnits.NO_ABS:
						case ImGearResolutionUnits.INCHES:
							// Above 200000 the value is scaled in double and rounded to a whole
							// number over 1. At or below it, multiplying by 10000 stays under
							// Int32.MaxValue (200000 * 10000 = 2e9).
							if (_numeratorX > 200000)
							{
								_numeratorX = (int)((39.37 * (_numeratorX / (double)_denominatorX)) + .5);
								_denominatorX = 1;
							}
							else
							{
								// 10000/254 is 39.37 inches per meter, so 300/1 dpi becomes
								// 3000000/254, about 11811 per meter.
								_numeratorX *= 10000;
								_denominatorX *= 254;
							}
							if (_numeratorY > 200000)
							{
								_numeratorY = (int)((39.37 * (_numeratorY / (double)_denominatorY)) + .5);
								_denominatorY = 1;
							}
							else
							{
								_numeratorY *= 10000;
								_denominatorY *= 254;
							}
							break;
						case ImGearResolutionUnits.METERS:
							break;
						case ImGearResolutionUnits.CENTIMETERS:
							_numeratorX *= 100;
							_numeratorY *= 100;
							break;
						case ImGearResolutionUnits.TEN_INCHES:
							_numeratorX *= 1000;
							_denominatorX *= 254;
							_numeratorY *= 1000;
							_denominatorY *= 254;
							break;
						case ImGearResolutionUnits.TEN_CENTIMETERS:
							_numeratorX *= 10;
							_numeratorY *= 10;
							break;
						default:
							break;
					}
					break;

				case ImGearResolutionUnits.CENTIMETERS:
					switch (_units)
					{
						case ImGearResolutionUnits.NO_ABS:
						case ImGearResolutionUnits.INCHES:
							if (_numeratorX > 200000)
							{
								// Only the numerator is divided by 2.54 and rounded here; the
								// denominator is left as it is.
								_numeratorX = (int)((_numeratorX / 2.54) + .5);
							}
							else
							{
								// 300/1 dpi becomes 30000/254, about 118.1 per cm.
								_numeratorX *= 100;
								_denominatorX *= 254;
							}
							if (_numeratorY > 200000)
							{
								_numeratorY = (int)((_numeratorY / 2.54) + .5);
							}
							else
							{
								_numeratorY *= 100;
								_denominatorY *= 254;
							}
							break;
						case ImGearResolutionUnits.METERS:
							// One meter is 100 cm, so a count per meter is divided by 100.
							_denominatorX *= 100;
							_denominatorY *= 100;
							break;
						case ImGearResolutionUnits.CENTIMETERS:
							break;
						case ImGearResolutionUnits.TEN_INCHES:
							_numeratorX *= 10;
							_denominatorX *= 254;
							_numeratorY *= 10;
							_denominatorY *= 254;
							break;
						case ImGearResolutionUnits.TEN_CENTIMETERS:
							_denominatorX *= 10;
							_denominatorY *= 10;
							break;
						default:
							break;
					}
					break;

				case ImGearResolutionUnits.TEN_INCHES:
					switch (_units)
					{
						case ImGearResolutionUnits.NO_ABS:
						case ImGearResolutionUnits.INCHES:
							// A count per inch times 10 gives the count per ten inches; the
							// denominator stays the same.
							_numeratorX *= 10;
							_numeratorY *= 10;
							break;
						case ImGearResolutionUnits.METERS:
							_numeratorX *= 1000;
							_denominatorX *= 3937;
							_numeratorY *= 1000;
							_denominatorY *= 3937;
							break;
						case ImGearResolutionUnits.CENTIMETERS:
							_numeratorX *= 254;
							_denominatorX *= 10;
							_numeratorY *= 254;
							_denominatorY *= 10;
							break;
						case ImGearResolutionUnits.TEN_INCHES:
							break;
						case ImGearResolutionUnits.TEN_CENTIMETERS:
							_numeratorX *= 254;
							_denominatorX *= 100;
							_numeratorY *= 254;
							_denominatorY *= 100;
							break;
						default:
							break;
					}
					break;

				case ImGearResolutionUnits.TEN_CENTIMETERS:
					switch (_units)
					{
						case ImGearResolutionUnits.NO_ABS:
						case ImGearResolutionUnits.INCHES:
							// The product with 1000 stays within Int32 for numerators up to 200000
							// (2e8).
							if (_numeratorX > 200000)
							{
								// 3.937 inches fit in ten centimeters, so 300 dpi becomes 1181/1.
								_numeratorX = (int)((3.937 * (_numeratorX / (double)_denominatorX)) + .5);
								_denominatorX = 1;
							}
							else
							{
								_numeratorX *= 1000;
								_denominatorX *= 254;
							}
							if (_numeratorY > 200000)
							{
								_numeratorY = (int)((3.937 * (_numeratorY / (double)_denominatorY)) + .5);
								_denominatorY = 1;
							}
							else
							{
								_numeratorY *= 1000;
								_denominatorY *= 254;
							}
							break;
						case ImGearResolutionUnits.METERS:
							// A meter holds ten ten-centimeter spans, so the count is divided by
							// 10.
							_denominatorX *= 10;
							_denominatorY *= 10;
							break;
						case ImGearResolutionUnits.CENTIMETERS:
							_numeratorX *= 10;
							_numeratorY *= 10;
							break;
						case ImGearResolutionUnits.TEN_INCHES:
							_numeratorX *= 100;
							_denominatorX *= 254;
							_numeratorY *= 100;
							_denominatorY *= 254;
							break;
						case ImGearResolutionUnits.TEN_CENTIMETERS:
							break;
						default:
							break;
					}
					break;

				default:
					break;
			}
			// The tag is updated after the values are rescaled, including when no inner case
			// matched.
			_units = newUnits;
		}

		#endregion Public

		#region Private

		/// <summary>
		/// A default-constructed struct has every field at 0, including the denominators;
		/// ConvertUnits sets those to 1 before dividing.
		/// </summary>
		int _numeratorX;
		int _denominatorX;
		int _numeratorY;
		int _denominatorY;
		ImGearResolutionUnits _units;

		#endregion Private
	}
}
