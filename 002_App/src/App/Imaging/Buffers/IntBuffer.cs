/*
 * Stores pixel values in a managed int array that starts empty and exposes them as unsigned
 * values, casting between uint and int on every read, write and fill.
 */
namespace App.Imaging.Buffers {
  using ImageGear.Core;
  using App.Imaging;

  internal sealed class IntBuffer : PixelBuffer {

    private int[] me;

    public IntBuffer() {
      me = new int[0];
    }
    public override ImGearArrayRef ArrayRef {
        get {
          return new ImGearArrayRef(me);
        }
    }

    public override int Length {
        get {
          return me.Length;
        }
        set {
          // The array is replaced only when the length differs, and the new one starts zeroed, so
          // earlier pixels are lost.
          if(me.Length != value) {
            me = new int[value];
          }
        }
    }

    [System.Runtime.CompilerServices.IndexerName("tg")]
    public override uint this[int index] {
        get {
            return (uint) me[index];
        }
        set {
          me[index] = (int) value;
        }
    }

    public override void Fill(int start, int count, uint value) {
      ArrayHelper.Fill(me, start, count, (int) value);
    }
  }
}
