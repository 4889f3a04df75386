/*
 * Converts a cancel reason entity to its DTO, copying id, text and both availability flags.
 */
namespace Melteria.Masterdata.CancelReason
{
    public static class CancelReasonMapper
    {
        public static CancelReasonDto ToCancelReasonDto(this CancelReasonEntity source)
        {
            return new CancelReasonDto(source.Id, source.Text, source.AvaliableInOrder, source.AvaliableInReservation);
        }
    }
}
