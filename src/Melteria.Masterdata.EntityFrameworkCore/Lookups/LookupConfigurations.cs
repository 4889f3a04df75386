/*
 * Assigns a table name to each of sixteen lookup and small master data entity types, one
 * configuration class per type. Each class passes its entity type and table name to the shared
 * TableConfiguration base. None of these classes configures owned types or child tables here,
 * unlike the Branch and CoveragePlan configurations, so any mapping beyond the table name is left
 * to that base.
 */
using Melteria.Masterdata.BodyPart;
using Melteria.Masterdata.CancelReason;
using Melteria.Masterdata.Category;
using Melteria.Masterdata.Classification;
using Melteria.Masterdata.Country;
using Melteria.Masterdata.CrossTenentProvider;
using Melteria.Masterdata.Currency;
using Melteria.Masterdata.DiscountReason;
using Melteria.Masterdata.IdentityType;
using Melteria.Masterdata.Nationality;
using Melteria.Masterdata.ProviderCategory;
using Melteria.Masterdata.RefundReason;
using Melteria.Masterdata.ServiceGroup;
using Melteria.Masterdata.ServicePrice;
using Melteria.Masterdata.ServiceType;
using Melteria.Masterdata.Title;

namespace Melteria.Masterdata.EntityFrameworkCore.Lookups;

public class CancelReasonConfiguration() : TableConfiguration<CancelReasonEntity>("CancelReasons");

public class RefundReasonConfiguration() : TableConfiguration<RefundReasonEntity>("RefundReasons");

public class DiscountReasonConfiguration() : TableConfiguration<DiscountReasonEntity>("DiscountReasons");

/// <summary>
/// Both entity types derive from LookupEntity and declare no members of their own.
/// </summary>
public class ServiceTypeConfiguration() : TableConfiguration<ServiceTypeEntity>("ServiceTypes");

public class ServiceGroupConfiguration() : TableConfiguration<ServiceGroupEntity>("ServiceGroups");

public class ProviderCategoryConfiguration() : TableConfiguration<ProviderCategoryEntity>("ProviderCategories");

public class BodyPartConfiguration() : TableConfiguration<BodyPartEntity>("BodyParts");

public class ClassificationConfiguration() : TableConfiguration<ClassificationEntity>("Classifications");

/// <summary>
/// ServicePriceEntity and TitleEntity derive from AggregateRoot rather than LookupEntity, yet use
/// the same base as the lookups.
/// </summary>
public class ServicePriceConfiguration() : TableConfiguration<ServicePriceEntity>("ServicePrices");

public class CrossTenentProviderConfiguration() : TableConfiguration<CrossTenentProviderEntity>("CrossTenentProviders");

public class CategoryConfiguration() : TableConfiguration<CategoryEntity>("Categories");

public class CountryConfiguration() : TableConfiguration<CountryEntity>("Countries");

public class CurrencyConfiguration() : TableConfiguration<CurrencyEntity>("Currencies");

public class IdentityTypeConfiguration() : TableConfiguration<IdentityTypeEntity>("IdentityTypes");

public class NationalityConfiguration() : TableConfiguration<NationalityEntity>("Nationalities");

public class TitleConfiguration() : TableConfiguration<TitleEntity>("Titles");
