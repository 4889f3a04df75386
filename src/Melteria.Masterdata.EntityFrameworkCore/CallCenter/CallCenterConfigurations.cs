/*
 * Maps the four call center entity types to their tables through the shared TableConfiguration
 * base, one class per type.
 */
using Melteria.Masterdata.CallCenter;

namespace Melteria.Masterdata.EntityFrameworkCore.CallCenter;

public class CallTypeConfiguration() : TableConfiguration<CallType>("CallTypes");

public class CallSubTypeConfiguration() : TableConfiguration<CallSubType>("CallSubTypes");

public class CallReasonConfiguration() : TableConfiguration<CallReason>("CallReasons");

public class CallSubReasonConfiguration() : TableConfiguration<CallSubReason>("CallSubReasons");
