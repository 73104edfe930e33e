/*
 * Holds three travel modes; member names are lowercase, so ToString yields lowercase text.
 */
namespace BradeLin.Common
{
    public enum GoogleMapMode { driving, walking, bicycling }
}
