using System;
namespace ImageGear.ART
{
    /// <summary>
    /// Defines event handlers used while loading, for ImGearARTHandler classes
    /// </summary>
    public struct ImGearARTLoadEvents
    {
        #region Public Members
        /// <summary>
        /// Defines event handler for DroppedAttribute event.
        /// This event is raised when an invalid attribute is encountered in
        /// the ART image file or when an unsupported or unrecognized attribute is 
        /// encountered.
        /// </summary>
        public EventHandler<ImGearARTDroppedAttributeEventArgs> DroppedAttribute { get; set; }

        /// <summary>
        /// Defines event handler for DroppedMark event.
        /// This event is raised when an invalid mark is encountered in
        /// the ART image file or when an unsupported or unrecognized mark type is 
        /// encountered or when an error occurs while converting 
        /// a supported mark type to an ImGearARTMark object.
        /// </summary>
        public EventHandler<ImGearARTDroppedMarkEventArgs> DroppedMark { get; set; }
        #endregion
    }
}
