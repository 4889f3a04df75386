/*
 * Maps both entity types to named tables by handing each type and table name to the shared
 * TableConfiguration base.
 */
using Melteria.Masterdata.AdditionalInfo;
using Melteria.Masterdata.AdditionalInfoType;

namespace Melteria.Masterdata.EntityFrameworkCore.AdditionalInfo;

public class AdditionalInfoConfiguration() : TableConfiguration<AdditionalInfoEntity>("AdditionalInfo");

public class AdditionalInfoTypeConfiguration() : TableConfiguration<AdditionalInfoTypeEntity>("AdditionalInfoTypes");
