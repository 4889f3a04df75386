/*
 * Byte-backed status with a single named value, 1; zero stays unnamed.
 */
namespace Melteria.Masterdata.Enums;

public enum ReportStatusEnum : byte
{
    Interpreted = 1
}
