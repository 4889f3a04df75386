/*
 * Generates random radiology master data with Bogus and stores it through the application services
 * or repositories. It covers branches, rooms, classifications, service groups, body parts,
 * modality groups, modalities and services. Each static Create…Faker method builds a rule set, and
 * the seeding methods call Generate on it in a loop, creating one record per iteration. Records
 * that refer to others draw their ids from lists or entities passed in or read beforehand, so the
 * referenced records have to be seeded first. SeedServices adds each created service id to the
 * list its faker reads from, so later services can require earlier ones.
 */
using Bogus;
using Melteria.Masterdata.Branch;
using Melteria.Masterdata.BodyPart;
using Melteria.Masterdata.Classification;
using Melteria.Masterdata.Enums;
using Melteria.Masterdata.Modality;
using Melteria.Masterdata.ModalityGroup;
using Melteria.Masterdata.Room;
using Melteria.Masterdata.Service;
using Melteria.Masterdata.ServiceGroup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;

namespace Melteria.Masterdata.DataSeed;

/// <summary>
/// Registered with ABP as a data seed contributor and resolved as a transient dependency, so each
/// resolution gets new injected services.
/// </summary>
public class FakeDataSeeder : IDataSeedContributor, ITransientDependency
{
    /// <summary>
    /// Injected services used by the seeding methods; the modality groups go through the generic
    /// repository because they are built as entities rather than DTOs.
    /// </summary>
    private readonly IRoomAppService _roomAppService;
    private readonly IBranchAppService _branchAppService;
    private readonly IBranchRepository _branchRepository;
    private readonly IRoomRepository _roomRepository;
    private readonly ICurrentTenant _currentTenant;
    private readonly IClassificationAppService _classificationAppService;
    private readonly IServiceGroupAppService _serviceGroupAppService;
    private readonly IBodyPartAppService _bodyPartAppService;
    private readonly IModalityAppService _modalityAppService;
    private readonly IRepository<ModalityGroupEntity, Guid> _modalityGroupRepository;
    private readonly IServiceServiceAppService _serviceServiceAppService;
    private readonly IUnitOfWorkManager _unitOfWorkManager;

    // Medical test data constants
    private static readonly string[] BodyParts = {
        "Head", "Neck", "Chest", "Abdomen", "Back", "Pelvis",
        "Left Arm", "Right Arm", "Left Hand", "Right Hand",
        "Left Leg", "Right Leg", "Left Foot", "Right Foot",
        "Left Shoulder", "Right Shoulder", "Left Hip", "Right Hip",
        "Left Knee", "Right Knee", "Left Ankle", "Right Ankle",
        "Spine", "Brain", "Heart", "Lungs", "Liver", "Kidneys"
    };

    /// <summary>
    /// Modality names shared by the modality group faker and the modality faker, so a group and a
    /// modality can carry the same name.
    /// </summary>
    private static readonly string[] ModalityTypes = {
        "CT", "MRI", "X-Ray", "Ultrasound", "PET", "DEXA",
        "Mammography", "Nuclear Medicine", "Fluoroscopy"
    };

    /// <summary>
    /// Pool for the modality CommonName, picked independently of the modality name.
    /// </summary>
    private static readonly string[] CommonNames = {
        "Siemens Somatom", "GE Signa", "Philips Ingenia", "Canon Aquilion", "Hitachi Oasis", "Toshiba Vantage"
    };

    /// <summary>
    /// Service name prefixes; the service faker adds a random suffix to each one.
    /// </summary>
    private static readonly string[] ServiceNames = {
        "X-Ray Chest", "CT Brain", "MRI Knee", "Ultrasound Abdomen",
        "Mammography", "PET Scan", "Bone Density", "Angiography",
        "Cardiac CT", "Spine MRI", "Dental X-Ray", "Echocardiogram"
    };


    public FakeDataSeeder(
        IRoomAppService roomAppService,
        IBranchRepository branchRepository,
        ICurrentTenant currentTenant,
        IRoomRepository roomRepository,
        IBranchAppService branchAppService,
        IClassificationAppService classificationAppService,
        IServiceGroupAppService serviceGroupAppService,
        IBodyPartAppService bodyPartAppService,
        IModalityAppService modalityAppService,
        IRepository<ModalityGroupEntity, Guid> modalityGroupRepository,
        IServiceServiceAppService serviceServiceAppService,
        IUnitOfWorkManager unitOfWorkManager)
    {
        _roomAppService = roomAppService;
        _branchRepository = branchRepository;
        _currentTenant = currentTenant;
        _roomRepository = roomRepository;
        _branchAppService = branchAppService;
        _classificationAppService = classificationAppService;
        _serviceGroupAppService = serviceGroupAppService;
        _bodyPartAppService = bodyPartAppService;
        _modalityGroupRepository = modalityGroupRepository;
        _modalityAppService = modalityAppService;
        _serviceServiceAppService = serviceServiceAppService;
        _unitOfWorkManager = unitOfWorkManager;
    }

    /// <summary>
    /// Returns an already completed task, so this contributor writes nothing during the data seed
    /// run.
    /// </summary>
    public async Task SeedAsync(DataSeedContext context)
    {
        await Task.CompletedTask;
    }

    /// <summary>
    /// Uses the modalityAppService argument, not the injected field, to create modalities. Groups
    /// are inserted first because their ids feed the modality faker's GroupId rule. With the
    /// default count of 5, five groups and five modalities are created.
    /// </summary>
    public async Task SeedModalities(IModalityAppService modalityAppService, int count = 5)
    {
        // Create fake modality groups first
        var modalityGroupFaker = CreateModalityGroupFaker();
        var modalityGroups = new List<Guid>();
        for (int i = 0; i < count; i++)
        {
            var modalityGroup = modalityGroupFaker.Generate();
            // The id the repository returns is kept, so GroupId always points at a group inserted
            // in this call.
            var insertedModalityGroup = await _modalityGroupRepository.InsertAsync(modalityGroup);
            modalityGroups.Add(insertedModalityGroup.Id);
        }

        // Reads every existing room and branch. BranchId is picked from the branch list for each
        // modality, so branches must exist before this runs. The room list is only used when the
        // RoomId coin flip comes up true.
        var roomIds = (await _roomRepository.ToArrayAsync()).Select(x => x.Id).ToList();
        var branchIds = (await _branchRepository.ToArrayAsync()).Select(x => x.Id).ToList();
        // Create fake modalities
        var modalityFaker = CreateModalityFaker(modalityGroups, roomIds, branchIds);
        for (int i = 0; i < count; i++)
        {
            var modality = modalityFaker.Generate();
            await modalityAppService.CreateAsync(modality);
        }
    }

    /// <summary>
    /// Creates 50 body parts. The names come from a pool of 28, so at least 22 of the records
    /// repeat a name that is already used; the random codes tell them apart.
    /// </summary>
    private async Task CreateFakeBodyPartAsync()
    {
        var faker = CreateBodyPartFaker();

        const int count = 50;

        for (var i = 0; i < count; i++)
        {
            var bodyPart = faker.Generate();
            await _bodyPartAppService.CreateAsync(bodyPart);
        }
    }

    private async Task CreateFakeServiceGroupAsync()
    {

        var faker = CreateServiceGroupFaker();

        const int count = 50;

        for (var i = 0; i < count; i++)
        {
            var serviceGroup = faker.Generate();

            await _serviceGroupAppService.CreateAsync(serviceGroup);

        }
    }

    private async Task CreateFakeClassificationAsync()
    {

        var faker = CreateClassificationFaker();

        const int count = 50;

        for (var i = 0; i < count; i++)
        {
            var classification = faker.Generate();
            await _classificationAppService.CreateAsync(classification);
        }

    }

    /// <summary>
    /// Rooms need a branch id, so the branches are read first and must already exist. The faker
    /// picks one of them at random for each room.
    /// </summary>
    private async Task CreateFakeRoomsAsync()
    {

        var branchEntities = await _branchRepository.GetListAsync();
        var faker = CreateRoomFaker(branchEntities);

        const int count = 50;

        for (var i = 0; i < count; i++)
        {
            var room = faker.Generate();
            await _roomAppService.CreateAsync(room);
        }

    }

    /// <summary>
    /// Creates 50 branches, one CreateAsync call each. These have to run before rooms or modalities
    /// are seeded.
    /// </summary>
    private async Task CreateFakeBranchesAsync()
    {

        const int count = 50;

        var faker = CreateBranchFaker();

        for (var i = 0; i < count; i++)
        {
            var branch = faker.Generate();
            await _branchAppService.CreateAsync(branch);
        }
    }

    public static Faker<CreateUpdateBranchDto> CreateBranchFaker()
    {

        // Codes are 8 random alphanumerics in upper case. The two PACS router IP lists each hold 1
        // to 3 random addresses. Latitude and longitude span the full valid ranges of -90..90 and
        // -180..180.
        return new Faker<CreateUpdateBranchDto>()
        .RuleFor(b => b.Code, f => f.Random.AlphaNumeric(8).ToUpper())
        .RuleFor(b => b.Name, f => f.Company.CompanyName())
        .RuleFor(b => b.SecondaryLanguageName, f => f.Company.CompanyName())
        .RuleFor(b => b.Description, f => f.Lorem.Sentence())
        .RuleFor(b => b.IsActive, f => f.Random.Bool())
        .RuleFor(b => b.Address, f => f.Address.FullAddress())
        .RuleFor(b => b.IntegrationCode, f => f.Random.AlphaNumeric(10))
        .RuleFor(b => b.Latitude, f => f.Random.Double(-90, 90))
        .RuleFor(b => b.Longitude, f => f.Random.Double(-180, 180))
        .RuleFor(b => b.PacsRouterRealIP, f => Enumerable.Range(0, f.Random.Number(1, 3))
        .Select(_ => f.Internet.Ip()).ToList())
        .RuleFor(b => b.PacsRouterLocalIP, f => Enumerable.Range(0, f.Random.Number(1, 3))
        .Select(_ => f.Internet.Ip()).ToList())
        .RuleFor(b => b.PacsRouterAEtitle, f => f.Random.AlphaNumeric(16))
        .RuleFor(b => b.ResponsiblePersonal, f => new List<Guid>())
        .RuleFor(b => b.AdditionalInfo, f => null)
        .RuleFor(b => b.WorkingTimes, f => GetFakeWorkingTimes(f));


        // Builds 1 to 7 entries, each on a different day numbered 1 to 7, because Bogus Number
        // includes both bounds.
        static List<BranchWorkingTimes>? GetFakeWorkingTimes(Faker f)
        {
            List<BranchWorkingTimes>? workingTimes = new List<BranchWorkingTimes>();
            int count = f.Random.Number(1, 7);
            // Tracks the days already chosen so that no day appears twice in one branch's
            // schedule.
            var usedDays = new HashSet<byte>();

            for (int i = 0; i < count; i++)
            {
                byte day;
                // Redraws until an unused day comes up. This always ends because at most 7 days
                // are requested out of 7. When count is 7 and six days are taken, it retries until
                // it hits the last free day.
                do
                {
                    day = (byte)f.Random.Number(1, 7);
                } while (usedDays.Contains(day));

                usedDays.Add(day);
                // Start hours of 6 to 12 and end hours of 17 to 22 keep the end after the start.
                // D2 pads the hour, so 6 becomes "06:00" and 21 becomes "21:00".
                var startHour = f.Random.Number(6, 12);
                var endHour = f.Random.Number(17, 22);

                workingTimes.Add(new BranchWorkingTimes(
                    day: day,
                    from: $"{startHour:D2}:00",
                    to: $"{endHour:D2}:00"
                ));
            }
            return workingTimes;
        }
    }

    public static Faker<CreateUpdateRoomDto> CreateRoomFaker(List<BranchEntity> branchEntities)
    {
        // BranchId uses ListItem over the branches passed in, so the list needs at least one
        // branch. SplitRoomByPerformingPhysician uses the constant-value overload, so every room
        // gets false.
        return new Faker<CreateUpdateRoomDto>()
            .RuleFor(r => r.Code, f => f.Random.AlphaNumeric(8).ToUpper())
            .RuleFor(r => r.Name, f => f.Commerce.Department())
            .RuleFor(r => r.SecondaryLanguageName, f => f.Commerce.Department())
            .RuleFor(r => r.Description, f => f.Lorem.Sentence())
            .RuleFor(r => r.IsActive, f => f.Random.Bool())
            .RuleFor(r => r.TargetCash, f => f.Random.Float(1000, 10000))
            .RuleFor(r => r.TargetInsurance, f => f.Random.Float(1000, 10000))
            .RuleFor(r => r.TargetCopayment, f => f.Random.Float(100, 1000))
            .RuleFor(r => r.TargetContracts, f => f.Random.Int(5000, 50000))
            .RuleFor(r => r.MaxCapcityPerHour, f => f.Random.Number(1, 20))
            .RuleFor(r => r.AllowOverBooking, f => f.Random.Bool())
            .RuleFor(r => r.OverBookingNumber, f => f.Random.Number(0, 5))
            .RuleFor(r => r.SplitRoomByPerformingPhysician, false)
            .RuleFor(r => r.RequireModality, f => false)
            .RuleFor(r => r.AllowServicesQueue, f => f.Random.Bool())
            .RuleFor(r => r.BranchId, f => f.Random.ListItem(branchEntities).Id)
            .RuleFor(r => r.PerformingPhysicians, f => null)
            ;
    }

    public static Faker<CreateUpdateClassificationDto> CreateClassificationFaker()
    {
        // Categories(1) returns an array with one category, and [0] takes it. Name and
        // SecondaryLanguageName are drawn separately, so they can differ.
        return new Faker<CreateUpdateClassificationDto>()
        .RuleFor(c => c.Code, f => f.Random.AlphaNumeric(8).ToUpper())
        .RuleFor(c => c.Name, f => f.Commerce.Categories(1)[0])
        .RuleFor(c => c.SecondaryLanguageName, f => f.Commerce.Categories(1)[0])
        .RuleFor(c => c.Description, f => f.Lorem.Sentence())
        .RuleFor(c => c.IsActive, f => f.Random.Bool());
    }

    public static Faker<CreateUpdateServiceGroupDto> CreateServiceGroupFaker()
    {
        return new Faker<CreateUpdateServiceGroupDto>()
            .RuleFor(sg => sg.Code, f => f.Random.AlphaNumeric(8).ToUpper())
            .RuleFor(sg => sg.Name, f => f.Commerce.Department())
            .RuleFor(sg => sg.SecondaryLanguageName, f => f.Commerce.Department())
            .RuleFor(sg => sg.Description, f => f.Lorem.Sentence())
            .RuleFor(sg => sg.IsActive, f => f.Random.Bool());
    }

    /// <summary>
    /// Name and SecondaryLanguageName are each picked from BodyParts on their own, so one record
    /// can pair two different body part names.
    /// </summary>
    public static Faker<CreateUpdateBodyPartDto> CreateBodyPartFaker()
    {
        return new Faker<CreateUpdateBodyPartDto>()
            .RuleFor(bp => bp.Code, f => f.Random.AlphaNumeric(8).ToUpper())
            .RuleFor(bp => bp.Name, f => f.PickRandom(BodyParts))
            .RuleFor(bp => bp.SecondaryLanguageName, f => f.PickRandom(BodyParts))
            .RuleFor(bp => bp.Description, f => f.Lorem.Sentence())
            .RuleFor(bp => bp.IsActive, f => f.Random.Bool());
    }

    /// <summary>
    /// Uses CustomInstantiator because the entity is built through its static Create factory with
    /// an explicit random id, not by setting properties. With 9 modality types, groups can share a
    /// name.
    /// </summary>
    public static Faker<ModalityGroupEntity> CreateModalityGroupFaker()
    {
        return new Faker<ModalityGroupEntity>()
            .CustomInstantiator(f => ModalityGroupEntity.Create(
                id: f.Random.Guid(),
                name: f.PickRandom(ModalityTypes)
            ));
    }

    /// <summary>
    /// GroupId and BranchId are always taken from their lists. RoomId is a room id in about half
    /// the cases and null otherwise. PORT is a number from 1024 to 65535 turned into text.
    /// </summary>
    public static Faker<CreateUpdateModalityDto> CreateModalityFaker(List<Guid> modalityGroup, List<Guid> roomsList, List<Guid> branchIdsList)
    {
        return new Faker<CreateUpdateModalityDto>()
            .RuleFor(m => m.Code, f => f.Random.AlphaNumeric(8).ToUpper())
            .RuleFor(m => m.Name, f => f.PickRandom(ModalityTypes))
            .RuleFor(m => m.CommonName, f => f.PickRandom(CommonNames))
            .RuleFor(m => m.IsActive, f => f.Random.Bool())
            .RuleFor(m => m.GroupId, f => f.PickRandom(modalityGroup))
            .RuleFor(m => m.RoomNumber, f => f.Random.Number(1, 20))
            .RuleFor(m => m.PatientMaxWeight, f => f.Random.Decimal(50, 250))
            .RuleFor(m => m.PatientMaxWaistSize, f => f.Random.Decimal(60, 150))
            .RuleFor(m => m.AEtitle, f => f.Random.AlphaNumeric(16).ToUpper())
            .RuleFor(m => m.PORT, f => f.Random.Number(1024, 65535).ToString())
            .RuleFor(m => m.IP, f => f.Internet.Ip())
            .RuleFor(m => m.Location, f => f.Address.SecondaryAddress())
            .RuleFor(m => m.AllowDicomStore, f => f.Random.Bool())
            .RuleFor(m => m.AllowWorklist, f => f.Random.Bool())
            .RuleFor(m => m.ExculdeForReporting, f => f.Random.Bool())
            .RuleFor(m => m.NotesAndRestrictions, f => f.Lorem.Paragraph(3))
            .RuleFor(m => m.RoomId, f => f.Random.Bool() ? f.PickRandom(roomsList) : (Guid?)null)
            .RuleFor(m => m.BranchId, f => f.PickRandom(branchIdsList));
    }

    /// <summary>
    /// Bogus applies rules in the order they are declared. That order lets SecondaryLanguageName
    /// copy the Name already set on the same object.
    /// </summary>
    public static Faker<CreateUpdateServiceDto> CreateServiceFaker(
      List<Guid> bodyParts,
      List<Guid> modalityIds,
      List<Guid> classificationIds,
      List<Guid> serviceGroupIds,
      List<Guid> serviceIds)
    {
        return new Faker<CreateUpdateServiceDto>()
        .RuleFor(s => s.Code, f => f.Random.AlphaNumeric(8).ToUpper())
        .RuleFor(s => s.HISCode, f => f.Random.AlphaNumeric(10).ToUpper())
        .RuleFor(s => s.Name, f => f.PickRandom(ServiceNames) + " " + f.Random.AlphaNumeric(10).ToUpper())
        .RuleFor(s => s.SecondaryLanguageName, (f, s) => s.Name)
        .RuleFor(s => s.Description, f => f.Lorem.Sentence())
        .RuleFor(s => s.IsActive, f => f.Random.Bool())
        .RuleFor(s => s.IsExtra, f => f.Random.Bool())
        .RuleFor(s => s.CheckAfter, f => f.Random.Number(0, 72))
        .RuleFor(s => s.DefaultProcudureTime, f => f.Random.Double(15, 120))
        .RuleFor(s => s.Preparation, f => f.Lorem.Paragraph(3))
        .RuleFor(s => s.Warning, f => f.Lorem.Sentence())
        .RuleFor(s => s.ReportCount, f => f.Random.Number(1, 3))
        .RuleFor(s => s.RequiredPerformaingPhyscian, f => f.Random.Bool())
        .RuleFor(s => s.ClassificationId, f => f.Random.Bool() ? f.PickRandom(classificationIds) : (Guid?)null)
        .RuleFor(s => s.ServiceType, f => f.PickRandom<ServiceTypeEnum>())
        .RuleFor(s => s.ERPCode, f => f.Random.AlphaNumeric(8))
        .RuleFor(s => s.TAXCode, f => f.Random.AlphaNumeric(8))
        .RuleFor(s => s.SplitToRTAndLTWorkList, f => f.Random.Bool())
        .RuleFor(s => s.PortableService, f => f.Random.Bool())
        .RuleFor(s => s.ExamGender, f => f.PickRandom<GenderEnum>())
        .RuleFor(s => s.RequireReportedReport, f => f.Random.Bool())
        .RuleFor(s => s.ReportLevel, f => f.Random.Bool() ? f.PickRandom<ReportStatusEnum>() : (ReportStatusEnum?)null)
        .RuleFor(s => s.RequireVerifiedReport, f => f.Random.Bool())
        .RuleFor(s => s.ServiceGroupId, f => f.PickRandom(serviceGroupIds))
        .RuleFor(s => s.Taxable, f => f.Random.Bool())
        .RuleFor(s => s.Discountable, f => f.Random.Bool())
        .RuleFor(s => s.PreAuthorization, f => f.Random.Bool())
        .RuleFor(s => s.Refundable, f => f.Random.Bool())
        .RuleFor(s => s.ShowOnWorklist, f => f.Random.Bool())
        .RuleFor(s => s.RequireLTRT, f => f.Random.Bool())
        .RuleFor(s => s.BodyPartIds, f => f.Random.Bool()
            ? Enumerable.Range(0, f.Random.Number(1, 3)).Select(_ => f.PickRandom(bodyParts)).ToList()
            : null)
        .RuleFor(s => s.RequiresAdditionalServiceIds, f => f.Random.Bool() && serviceIds.Count > 0
            ? Enumerable.Range(0, f.Random.Number(1, 3)).Select(_ => f.PickRandom(serviceIds)).ToList()
            : null);
        
    }

    /// <summary>
    /// Generates count services, 20 by default, one at a time. They go in sequence so each new id
    /// is in the shared list before the next one is generated.
    /// </summary>
    public static async Task SeedServices(
       IServiceServiceAppService serviceAppService,
       List<Guid> bodyParts,
       List<Guid> modalityIds,
       List<Guid> classificationIds,
       List<Guid> serviceGroupIds,
       List<Guid> serviceIds,
       int count = 20)
    {
        var faker = CreateServiceFaker( bodyParts, modalityIds, classificationIds, serviceGroupIds, serviceIds);

        for (int i = 0; i < count; i++)
        {
            var serviceDto = faker.Generate();
            var service = await serviceAppService.CreateAsync(serviceDto);

            // Only successful results add their id. A failed create leaves the list unchanged, so
            // later services never refer to it, and the caller's list ends up with every id that
            // was created.
            if(service.IsSuccess)
                serviceIds.Add(service.Value.Id);
        }
    }


}
