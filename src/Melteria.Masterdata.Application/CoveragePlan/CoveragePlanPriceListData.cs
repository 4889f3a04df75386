/*
 * Groups the price-list arguments for a plan's parent, complementary and last complementary
 * coverage plans with a list of coverage plan service entities, and starts that list empty.
 */
using Melteria.Masterdata.Args.CoveragePlan;
using Melteria.Masterdata.CoveragePlanService;
using System.Collections.Generic;

namespace Melteria.Masterdata.CoveragePlan
{
    public sealed class CoveragePlanPriceListData
    {
        public CreateCoveragePlanPriceListValueObjectArgs ParentCoveragePlan { get; set; }
        public CreateCoveragePlanPriceListValueObjectArgs ComplementaryCoveragePlan { get; set; }
        public CreateCoveragePlanPriceListValueObjectArgs LastComplementaryCoveragePlan { get; set; }
        public List<CoveragePlanServiceEntity> SerciceList { get; set; } = [];
    }
}
