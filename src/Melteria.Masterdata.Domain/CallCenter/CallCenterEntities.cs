/*
 * Call center lookup aggregates that share a base with editable Text and Comment. The sub-type and
 * sub-reason entities add the id of their parent type or reason, and the two deleting messages
 * carry only the id being removed.
 */
using Volo.Abp.Domain.Entities;

namespace Melteria.Masterdata.CallCenter;

public abstract class CallCenterEntity(Guid id, string text, string comment) : AggregateRoot<Guid>(id)
{
    public string Text { get; private set; } = text;
    public string Comment { get; private set; } = comment;

    public void SetText(string text) => Text = text;

    public void SetComment(string comment) => Comment = comment;
}

public class CallType(Guid id, string text, string comment) : CallCenterEntity(id, text, comment);

public class CallSubType(Guid id, Guid callTypeId, string text, string comment) : CallCenterEntity(id, text, comment)
{
    public Guid CallTypeId { get; private set; } = callTypeId;
}

public class CallReason(Guid id, string text, string comment) : CallCenterEntity(id, text, comment);

public class CallSubReason(Guid id, Guid callReasonId, string text, string comment) : CallCenterEntity(id, text, comment)
{
    public Guid CallReasonId { get; private set; } = callReasonId;
}

public record CallTypeDeletingEto(Guid CallTypeId);

public record CallReasonDeletingEto(Guid CallReasonId);
