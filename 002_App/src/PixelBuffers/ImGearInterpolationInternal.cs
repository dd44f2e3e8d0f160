/*
 * Row codecs that move pixel values between a typed work buffer and a target array held by an
 * ImGearArrayRef, each class pairing one work element type with one target element type. Attach
 * sizes the work buffer and records the target. Encode writes work buffer to target, and Decode
 * fills the work buffer from the target. When a ColumnCodec is given, both directions are handed
 * to it with an element count of buffer length divided by m_length. Otherwise values are converted
 * one by one with truncating casts. Attach must come before Encode or Decode, since until then
 * m_buffer is null. PixelBufferFactory2 picks the byte, short or int class by store kind.
 */
using System;
using ImageGear.Core;
using ImageGear.Processing;

namespace PixelBuffers
{
#pragma warning disable 1591

    /////////////////////////////////////////////////////////////////////////////
	sealed class Int16IntBuffer : App.Imaging.Buffers.RowCodec 
	{
			/// <summary>
			/// Short work buffer whose values go to, and come from, an int[] target.
			/// </summary>
			short[]					m_buffer;
			/// <summary>
			/// Work values per element: the count passed to Attach is multiplied by it.
			/// </summary>
			int						m_length;
			/// <summary>
			/// Null unless the codec constructor ran, and null selects the plain cast loops.
			/// </summary>
			App.Flags.ColumnCodec	m_codec;

			///////////////////////////////////////////////////////////////////////////
			ImageGear.Core.ImGearArrayRef m_target = new ImageGear.Core.ImGearArrayRef();
			/// <summary>
			/// Builds a new ImGearArrayRef over m_buffer on each read, so it reflects whichever
			/// array the last Attach left in place.
			/// </summary>
			override public ImageGear.Core.ImGearArrayRef ArrayRef
			{
				get{ return new ImGearArrayRef(m_buffer); }
			}

			///////////////////////////////////////////////////////////////////////////
			override public void Attach( ImGearArrayRef arrayRef, int count )        
			{
				// The work buffer is reused while its size matches and is reallocated otherwise. It needs
				// m_length values per element of count, e.g. 3 × 100 = 300 shorts.
				if( m_buffer == null || m_length*count != m_buffer.Length )
					m_buffer = new short[m_length*count];
				// Encode and Decode later read Content and Offset from this ref, so the target
				// must stay valid until they run.
				m_target = arrayRef;
			}

			///////////////////////////////////////////////////////////////////////////
			override public void Encode()           
			{
				if( m_codec == null )
				{
                    // The target content must be an int[], otherwise the cast throws
                    // InvalidCastException.
                    int[]	e = (int[])m_target.Content;
		            int		h = m_target.Offset;

                    int     i = 0;
                    
                    int     j = m_buffer.Length;
                    // Each short goes out through ushort, so it lands as 0..65535, e.g. -1 becomes
                    // 65535.
                    while( j-- > 0 )
				        e[h++] = (ushort)m_buffer[i++];
				}
				else 
                   m_codec.Encode( m_buffer, 
                                 0,
						         (int[])m_target.Content, 
						         m_target.Offset, 
						         m_buffer.Length / m_length );
			}

			///////////////////////////////////////////////////////////////////////////
			override public void Decode()           
			{
				if( m_codec == null )
				{
                    int[]	e = (int[])m_target.Content;
		            int		h = m_target.Offset;

                    int     i = 0;
                    
                    int     j = m_buffer.Length;
                    // Keeps only the low 16 bits of each int, e.g. 65535 comes back as -1 and
                    // 70000 as 4464.
                    while( j-- > 0 )
				        m_buffer[i++] = (short)(ushort)e[h++];
				}
				else
					m_codec.Decode(  m_buffer, 
                                      0,
									 (int[])m_target.Content,
									 m_target.Offset, 
									 m_buffer.Length / m_length );
			}
		
			///////////////////////////////////////////////////////////////////////////
			internal Int16IntBuffer( int length )
			{
				// Without a codec every target value maps to exactly one work value, with m_length
				// only setting the size.
				m_length = length;
			}

			///////////////////////////////////////////////////////////////////////////
			internal Int16IntBuffer( App.Flags.ColumnCodec codec )         
			{
				// The codec supplies the per-element length, and keeping it switches Encode and
				// Decode to the codec path. A null codec throws NullReferenceException here when
				// Length is read.
				m_length = ( m_codec = codec ).Length;
			}
		}

    /////////////////////////////////////////////////////////////////////////////
	sealed class PixelBufferFactory2
	{
            /////////////////////////////////////////////////////////////////////
            private PixelBufferFactory2(){}

			///////////////////////////////////////////////////////////////////////////
			static internal App.Imaging.Buffers.RowCodec CreateFromSize(    ImageTransforms.RasterHelper.ValueStoreKind	kind,
											int     length) 
			{
				// BYTE maps to ByteBuffer2, SHORT to Int16Buffer and INT to Int32Buffer. All three
				// use a plain per-value path sized by length.
				switch( kind )
				{
					case ImageTransforms.RasterHelper.ValueStoreKind.BYTE:
						return new ByteBuffer2( length );
                    case ImageTransforms.RasterHelper.ValueStoreKind.SHORT:
						return new Int16Buffer( length );
					case ImageTransforms.RasterHelper.ValueStoreKind.INT:
						return new Int32Buffer( length );
				};
				
				// Any other kind raises PARAMETER_HAS_INVALID_VALUE and passes the kind's integer
				// value with the message.
				ImGearException.ThrowError( ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, App.Strings.StringDecoder.Decode( 492986940 ), (int)kind );
				/* never  reachable */ return null;
			}

			///////////////////////////////////////////////////////////////////////////
			static internal App.Imaging.Buffers.RowCodec CreateFromSource(    ImageTransforms.RasterHelper.ValueStoreKind	kind,
											App.Flags.ColumnCodec		codec) 
			{
				// Same mapping as CreateFromSize, but the buffers delegate conversion to the given
				// codec.
				switch( kind )
				{
					case ImageTransforms.RasterHelper.ValueStoreKind.BYTE:
						return new ByteBuffer2( codec );
                    case ImageTransforms.RasterHelper.ValueStoreKind.SHORT:
						return new Int16Buffer( codec );
					case ImageTransforms.RasterHelper.ValueStoreKind.INT:
						return new Int32Buffer( codec );
				};
				
				// An unknown kind raises the same error code as CreateFromSize, with the kind's
				// integer value.
				ImGearException.ThrowError( ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, StringDecoding.StringDecoder5.GetString( 492986914 ), (int)kind );
				/* never  reachable */ return null;
			}
		}

    /////////////////////////////////////////////////////////////////////////////
	sealed class ByteBuffer2 : App.Imaging.Buffers.RowCodec 
	{
			/// <summary>
			/// Byte work buffer paired with a short[] target.
			/// </summary>
			byte[]					m_buffer;
			int						m_length;
			App.Flags.ColumnCodec	m_codec;

			///////////////////////////////////////////////////////////////////////////
			ImageGear.Core.ImGearArrayRef m_target = new ImageGear.Core.ImGearArrayRef();
			override public ImageGear.Core.ImGearArrayRef ArrayRef
			{
				get{ return new ImGearArrayRef(m_buffer); }
			}

			///////////////////////////////////////////////////////////////////////////
			override public void Attach( ImGearArrayRef arrayRef, int count )        
			{
				// Reused while it holds exactly m_length × count bytes, reallocated otherwise.
				if( m_buffer == null || m_length*count != m_buffer.Length )
					m_buffer = new byte[m_length*count];
				m_target = arrayRef;
			}
            
			///////////////////////////////////////////////////////////////////////////
			override public void Encode()           
			{
				if( m_codec == null )
				{
                    short[]	e = (short[])m_target.Content;
		            int		h = m_target.Offset;

                    int     i = 0;
                    
                    int     j = m_buffer.Length;
                    // Bytes widen without sign, so 200 is stored as short 200.
                    while( j-- > 0 )
				        e[h++] = (short)m_buffer[i++];
				}
				else
				    m_codec.Encode( m_buffer, 
				                 0,
						         (short[])m_target.Content, 
						         m_target.Offset, 
						         m_buffer.Length / m_length );
			}

			///////////////////////////////////////////////////////////////////////////
			override public void Decode()           
			{
				if( m_codec == null )
				{
                    short[]	e = (short[])m_target.Content;
		            int		h = m_target.Offset;

                    int     i = 0;
                    
                    int     j = m_buffer.Length;
                    // Only the low 8 bits survive, e.g. short -56 goes through ushort 65480 to
                    // byte 200, and 300 becomes 44.
                    while( j-- > 0 )
				        m_buffer[i++] = (byte)(ushort)e[h++];
				}
				else
				    m_codec.Decode( m_buffer, 
                                  0,
						          (short[])m_target.Content, 
						          m_target.Offset, 
						          m_buffer.Length / m_length );
			}

			///////////////////////////////////////////////////////////////////////////
			internal ByteBuffer2( int length )
			{
				m_length = length;
			}

			///////////////////////////////////////////////////////////////////////////
			internal ByteBuffer2( App.Flags.ColumnCodec codec )
			{
				// Choosing the codec constructor makes the codec, not the casts, decide how bytes
				// map to shorts.
				m_length = ( m_codec = codec ).Length;
			}
		}

    /////////////////////////////////////////////////////////////////////////////
	sealed class Int16Buffer : App.Imaging.Buffers.RowCodec 
	{
			/// <summary>
			/// Short work buffer paired with a short[] target, so the plain path is a straight
			/// copy.
			/// </summary>
			short[]					m_buffer;
			int						m_length;
			App.Flags.ColumnCodec	m_codec;

			///////////////////////////////////////////////////////////////////////////
			ImageGear.Core.ImGearArrayRef m_target = new ImageGear.Core.ImGearArrayRef();
			override public ImageGear.Core.ImGearArrayRef ArrayRef
			{
				get{ return new ImGearArrayRef(m_buffer); }
			}

			///////////////////////////////////////////////////////////////////////////
			override public void Attach( ImGearArrayRef arrayRef, int count )        
			{
				// Reused while it holds exactly m_length × count shorts, reallocated otherwise.
				if( m_buffer == null || m_length*count != m_buffer.Length )
					m_buffer = new short[m_length*count];
				m_target = arrayRef;
			}

			///////////////////////////////////////////////////////////////////////////
			override public void Encode()           
			{
				// Array.Copy writes m_buffer.Length elements starting at m_target.Offset. It
				// throws ArgumentException if the target has fewer elements left than that.
				if( m_codec == null )
					Array.Copy( m_buffer,				// source
					                 0,          // source start point

							         m_target.Content,       // target
							         m_target.Offset,        // target start point
							         m_buffer.Length );     // count
				else  
				    m_codec.Encode( m_buffer, 
				                 0,
						         (short[])m_target.Content, 
						         m_target.Offset, 
						         m_buffer.Length / m_length );
			}
			
			///////////////////////////////////////////////////////////////////////////
			override public void Decode()           
			{
				// Mirror of Encode: reads m_buffer.Length elements from the target at its offset
				// into the start of the work buffer.
				if( m_codec == null )
					Array.Copy(
								m_target.Content,    // source
								m_target.Offset,     // source start point
								m_buffer,			  // target
								0,            // target start point
								m_buffer.Length );  // count
				else
				    m_codec.Decode( m_buffer, 
				                 0,
						         (short[])m_target.Content, 
						         m_target.Offset, 
						         m_buffer.Length / m_length );
			}

			///////////////////////////////////////////////////////////////////////////
			internal Int16Buffer( int length )
			{
				m_length = length;
			}

			///////////////////////////////////////////////////////////////////////////
			internal Int16Buffer( App.Flags.ColumnCodec codec )
			{
				m_length = ( m_codec = codec ).Length;
			}
		}


    /////////////////////////////////////////////////////////////////////////////
	sealed class Int16ByteBuffer : App.Imaging.Buffers.RowCodec 
	{
			/// <summary>
			/// Short work buffer paired with a byte[] target.
			/// </summary>
			short[]					m_buffer;
			int						m_length;
			App.Flags.ColumnCodec	m_codec;

			///////////////////////////////////////////////////////////////////////////
			ImageGear.Core.ImGearArrayRef m_target = new ImageGear.Core.ImGearArrayRef();
			public override ImageGear.Core.ImGearArrayRef ArrayRef
			{
				get{ return new ImGearArrayRef(m_buffer); }
			}

			///////////////////////////////////////////////////////////////////////////
			public override void Attach( ImGearArrayRef arrayRef, int count )        
			{
				// Reused while it holds exactly m_length × count shorts, reallocated otherwise.
				if( m_buffer == null || m_length*count != m_buffer.Length )
					m_buffer = new short[m_length*count];
				m_target = arrayRef;
			}

			///////////////////////////////////////////////////////////////////////////
			public override void Encode()           
			{
				if( m_codec == null )
                {
                    byte[]	e = (byte[])m_target.Content;
		            int		h = m_target.Offset;

                    int     i = 0;

                    // Each short keeps only its low byte, e.g. -1 goes through ushort 65535 to
                    // 255, and 256 becomes 0.
                    for( int j = m_buffer.Length; j-- > 0; )
                        e[h++] = (byte)(ushort)m_buffer[i++];
                }
				else
				    m_codec.Encode( m_buffer,
                                 0,
						         (byte[])m_target.Content,
						         m_target.Offset,
						         m_buffer.Length / m_length );
			}
			
			///////////////////////////////////////////////////////////////////////////
			public override void Decode()           
			{
				if( m_codec == null )
                {
                    byte[]	e = (byte[])m_target.Content;
		            int		h = m_target.Offset; 

                    int     i = 0;
                    
                    // Bytes widen to 0..255, so a round trip returns the same values only when the
                    // shorts were already in that range.
                    for( int j = m_buffer.Length; j-- > 0; )
                        m_buffer[i++] = e[h++];
                }
				else
				    m_codec.Decode( m_buffer,
                                 0,
						         (byte[])m_target.Content,
						         m_target.Offset,
						         m_buffer.Length / m_length );
			}
			
			///////////////////////////////////////////////////////////////////////////
			internal Int16ByteBuffer( int length )
			{
				m_length = length;
			}

			///////////////////////////////////////////////////////////////////////////
			internal Int16ByteBuffer( App.Flags.ColumnCodec codec )
			{
				m_length = ( m_codec = codec).Length;
			}
		}


    /////////////////////////////////////////////////////////////////////////////
	sealed class Int32CopyBuffer : App.Imaging.Buffers.RowCodec 
	{
			/// <summary>
			/// Int work buffer paired with an int[] target, so the plain path copies without any
			/// conversion.
			/// </summary>
			int[]					m_buffer;
			int						m_length;
			App.Flags.ColumnCodec	m_codec;

			///////////////////////////////////////////////////////////////////////////
			ImageGear.Core.ImGearArrayRef m_target = new ImageGear.Core.ImGearArrayRef();
			override public ImageGear.Core.ImGearArrayRef ArrayRef
			{
				get{ return new ImGearArrayRef(m_buffer); }
			}

			///////////////////////////////////////////////////////////////////////////
			override public void Attach( ImGearArrayRef arrayRef, int count )        
			{
				// Reused while it holds exactly m_length × count ints, reallocated otherwise.
				if( m_buffer == null || m_length*count != m_buffer.Length )
					m_buffer = new int[m_length*count];
				m_target = arrayRef;
			}

			///////////////////////////////////////////////////////////////////////////
			override public void Encode()           
			{
				// Copies the whole work buffer to the target at its offset, with Array.Copy doing
				// the bounds checks.
				if( m_codec == null )
					Array.Copy( m_buffer, 
					                 0,
							         m_target.Content, 
							         m_target.Offset, 
							         m_buffer.Length );
				else  
				    m_codec.Encode( m_buffer,
                                 0,
						         (int[])m_target.Content, 
						         m_target.Offset, 
						         m_buffer.Length / m_length );
			}

			///////////////////////////////////////////////////////////////////////////
			override public void Decode()           
			{
				// Loads the work buffer from the target at its offset, taking exactly
				// m_buffer.Length ints.
				if( m_codec == null )
					Array.Copy( 
							m_target.Content, 
							m_target.Offset, 
							m_buffer, 
							0, 
							m_buffer.Length );
				else  
				    m_codec.Decode( m_buffer,
                                 0,
									 (int[])m_target.Content, 
									 m_target.Offset, 
									 m_buffer.Length / m_length );
			}

			///////////////////////////////////////////////////////////////////////////
			internal Int32CopyBuffer( int length )
			{
				m_length = length;
			}

			///////////////////////////////////////////////////////////////////////////
			internal Int32CopyBuffer( App.Flags.ColumnCodec codec )
			{
				m_length = ( m_codec = codec ).Length;
			}
		}


    /////////////////////////////////////////////////////////////////////////////
	sealed class Int32Buffer : App.Imaging.Buffers.RowCodec 
	{
			/// <summary>
			/// Int work buffer paired with a short[] target.
			/// </summary>
			int[]					m_buffer;
			int						m_length;
			App.Flags.ColumnCodec	m_codec;

			///////////////////////////////////////////////////////////////////////////
			ImageGear.Core.ImGearArrayRef m_target = new ImageGear.Core.ImGearArrayRef();
			override public ImageGear.Core.ImGearArrayRef ArrayRef
			{
				get { return new ImGearArrayRef(m_buffer); }
			}

			///////////////////////////////////////////////////////////////////////////
			override public void Attach( ImGearArrayRef arrayRef, int count )        
			{
				// Reused while it holds exactly m_length × count ints, reallocated otherwise.
				if( m_buffer == null || m_length*count != m_buffer.Length )
					m_buffer = new int[m_length*count];
				m_target = arrayRef;
			}

			///////////////////////////////////////////////////////////////////////////
			override public void Encode()           
			{
				if( m_codec == null )
                {
                    short[]	e = (short[])m_target.Content;
		            int		h = m_target.Offset; 
		           
                    int     i = 0;
                    
                    int     j = m_buffer.Length;
                    // The low 16 bits are kept, e.g. 70000 goes through ushort 4464 to short 4464,
                    // and 65535 becomes -1.
                    while( j-- > 0)
				        e[h++] = (short)(ushort)m_buffer[i++];
				}
				else
                   m_codec.Encode( m_buffer, 
                                 0,
						         (short[])m_target.Content, 
						         m_target.Offset, 
						         m_buffer.Length / m_length );
			}

			///////////////////////////////////////////////////////////////////////////
			override public void Decode()           
			{
				if( m_codec == null )
                {
                    short[]	e = (short[])m_target.Content;
		            int		h = m_target.Offset;

                    int     i = 0;
                    
                    int     j = m_buffer.Length;
                    // Shorts come back unsigned, so -1 turns into 65535, never a negative int.
                    while( j-- > 0 )
				        m_buffer[i++] = (ushort)e[h++];
				}
				else
				    m_codec.Decode( m_buffer, 
				                 0,
						         (short[])m_target.Content, 
						         m_target.Offset, 
						         m_buffer.Length / m_length );
			}

			///////////////////////////////////////////////////////////////////////////
			internal Int32Buffer( int length )
			{
				m_length = length;
			}

			///////////////////////////////////////////////////////////////////////////
			internal Int32Buffer( App.Flags.ColumnCodec codec )
			{
				m_length = ( m_codec = codec).Length;
			}
		}


    /////////////////////////////////////////////////////////////////////////////
	sealed class Int32ByteBuffer : App.Imaging.Buffers.RowCodec 
	{
			/// <summary>
			/// Int work buffer paired with a byte[] target.
			/// </summary>
			int[]					m_buffer;
			int						m_length;
			App.Flags.ColumnCodec	m_codec;

			///////////////////////////////////////////////////////////////////////////
			ImageGear.Core.ImGearArrayRef m_target = new ImageGear.Core.ImGearArrayRef();
			override public ImageGear.Core.ImGearArrayRef ArrayRef
			{
				get { return new ImGearArrayRef( m_buffer ); }
			}

			///////////////////////////////////////////////////////////////////////////
			override public void Attach( ImGearArrayRef arrayRef, int count )        
			{
				// Reused while it holds exactly m_length × count ints, reallocated otherwise.
				if( m_buffer == null || m_length*count != m_buffer.Length )
					m_buffer = new int[m_length*count];
				m_target = arrayRef;
			}

			///////////////////////////////////////////////////////////////////////////
			override public void Encode()           
			{
				if( m_codec == null )
				{
				    byte[]	e = (byte[])m_target.Content;
		            int		h = m_target.Offset;
                    
                    int     i = 0;
                    
                    int     j = m_buffer.Length;
                    // Only the low 8 bits are written in the default unchecked context, e.g. 300
                    // becomes 44 and -1 becomes 255.
                    while( j-- > 0 )
				        e[h++] = (byte)m_buffer[i++];
				} 
				else   
				    m_codec.Encode( m_buffer,
                                 0,
						         (byte[])m_target.Content, 
						         m_target.Offset, 
						         m_buffer.Length / m_length );
			}
			
			///////////////////////////////////////////////////////////////////////////
			override public void Decode()           
			{
				if( m_codec == null )
				{
                    byte[]	e = (byte[])m_target.Content;
		            int		h = m_target.Offset; 

                    int     i = 0;
                    
                    int     j = m_buffer.Length;
                    // Bytes widen to 0..255 in the int buffer.
                    while( j-- > 0 )
				        m_buffer[i++] = e[h++];
				} 
				else 
				    m_codec.Decode( m_buffer, 
				                 0,
						         (byte[])m_target.Content, 
						         m_target.Offset, 
						         m_buffer.Length / m_length );
			}

			///////////////////////////////////////////////////////////////////////////
			internal Int32ByteBuffer( int length )
			{
				m_length = length;
			}

			///////////////////////////////////////////////////////////////////////////
			internal Int32ByteBuffer( App.Flags.ColumnCodec codec )
			{
				// As in the other classes, the codec's Length sets the per-element size, and a
				// null codec throws when it is read.
				m_length = ( m_codec = codec ).Length;
			}
		}

#pragma warning restore 1591
} // namespace PixelBuffers
