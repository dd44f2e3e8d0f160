namespace ChangeNotification
{
    /// <summary>
    /// Computes the target colour of one pixel from its source colour.
    /// </summary>
    internal interface IChangeListener
    {
        void OnChanged(ColorValue source, ColorValue target);
    }
}
