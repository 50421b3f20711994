namespace Rewired
{
    /// <summary>
    /// An interface providing access to flight pedals Controller elements.
    /// </summary>
    public interface IFlightPedalsTemplate : IControllerTemplate
    {
        /// <summary>
        /// Access to the Left Pedal element as an axis.
        /// </summary>
        IControllerTemplateAxis leftPedal { get; }
        /// <summary>
        /// Access to the Right Pedal element as an axis.
        /// </summary>
        IControllerTemplateAxis rightPedal { get; }
        /// <summary>
        /// Access to the Slide element as an axis.
        /// </summary>
        IControllerTemplateAxis slide { get; }
    }
}
