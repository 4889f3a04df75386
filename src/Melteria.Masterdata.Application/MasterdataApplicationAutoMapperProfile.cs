/*
 * Empty AutoMapper profile for the application layer's object mappings.
 */
using AutoMapper;
using Volo.Abp.DependencyInjection;

namespace Melteria.Masterdata;

public class MasterdataApplicationAutoMapperProfile : Profile
{
    public MasterdataApplicationAutoMapperProfile()
    {
    }
}
