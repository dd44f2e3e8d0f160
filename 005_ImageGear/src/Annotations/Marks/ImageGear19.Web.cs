/*
 * Defines two small holders: event arguments that pair a component control with a left, top, width
 * and height rectangle fixed at construction, and a mutable container for a byte array. Neither
 * type validates or derives anything; callers read values back through getter methods.
 */
namespace Annotations.Marks
{
  internal sealed class ComponentEventArgs : System.EventArgs
  {
    #region Internal instance constructors

    /// <summary>
    /// Stores each argument as given; nothing checks for a null component or negative sizes, so the
    /// getters return exactly what was passed.
    /// </summary>
    internal ComponentEventArgs(
        ImageGear.Web.ComponentControl component,
        int left,
        int top,
        int width,
        int height
        )
    {
      this.component = component;
      this.height = height;
      this.top = top;
      this.width = width;
      this.left = left;
    }

    #endregion // Internal instance constructors

    #region Internal instance properties

    [System.Runtime.CompilerServices.SpecialName]
    internal ImageGear.Web.ComponentControl GetComponent()
    {
      return this.component;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int GetHeight()
    {
      return this.height;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int GetTop()
    {
      return this.top;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int GetLeft()
    {
      return this.left;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int GetWidth()
    {
      return this.width;
    }

    #endregion // Internal instance properties

    #region Private instance data members
    
    /// <summary>
    /// Assigned only by the constructor, so each instance's values stay fixed after creation.
    /// </summary>
    private ImageGear.Web.ComponentControl component;
    private int height;
    private int top;
    private int width;
    private int left;

    #endregion // Private instance data members

  }
  internal sealed class ImageBuffer
  {
    #region Public instance constructors

    public ImageBuffer()
    {
    }

    #endregion // Public instance constructors

    #region Public instance properties

    [System.Runtime.CompilerServices.SpecialName]
    public byte[] GetBuffer()
    {
      return this.buffer;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public void SetBuffer(byte[] buffer)
    {
      this.buffer = buffer;
    }

    #endregion // Public instance properties

    #region Private instance data members

    /// <summary>
    /// Null until SetBuffer is called; SetBuffer keeps the array reference itself, so later changes
    /// to that array show through GetBuffer.
    /// </summary>
    private byte[] buffer;

    #endregion // Private instance data members

  }
}
