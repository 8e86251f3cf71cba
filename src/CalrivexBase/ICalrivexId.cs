/*
 * Gives an entity a settable string identifier named Id.
 */
namespace EldaRo.CalrivexBase
{
    public interface ICalrivexId
    {
        /// <summary>
        /// System.GUID
        /// </summary>
        string Id { get; set; }
    }
}
