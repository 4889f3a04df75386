/*
 * Empty class with no members; only its type is usable, as a localization resource marker.
 */
namespace Melteria.Masterdata.Localization;

public class MasterdataResource;
