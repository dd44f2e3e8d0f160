namespace Annotations.Marks
{
    /// <summary>
    /// Called each time a worker has finished a task or has shut down.
    /// </summary>
    /// <param name="sender">The worker's event source.</param>
    /// <param name="args">Component, slot index, worker index, thread identity and result.</param>
    internal delegate void ComponentEventHandler(object sender, ComponentEventArgs args);
}
