/*
 * Immutable latitude and longitude pair, with no range checks on either value.
 */
namespace Melteria.Masterdata.Args.Shared;

public record GeoLocation(double Latitude, double Longitude);
