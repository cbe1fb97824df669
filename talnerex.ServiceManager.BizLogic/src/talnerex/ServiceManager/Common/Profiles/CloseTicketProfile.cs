using AutoMapper;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using SPSDataContracts = talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace talnerex.ServiceManager.Common.Profiles
{
    /// <summary>
    /// Maps the service contracts' close requests onto the business layer's close infos:
    /// Reason becomes ClosingReason, CategoryId becomes TicketCategory; same-named members copy.
    /// </summary>
    public class CloseTicketProfile : Profile
    {
        public CloseTicketProfile()
        {
            CreateMap<CloseTicketInfo, SPSDataContracts.TicketCloseInfo>()
                .ForMember(d => d.ClosingReason, o => o.MapFrom(s => s.Reason))
                .ForMember(d => d.TicketCategory, o => o.MapFrom(s => s.CategoryId));
            CreateMap<CloseTicketInfo, SPSDataContracts.IncidentCloseInfo>()
                .ForMember(d => d.ClosingReason, o => o.MapFrom(s => s.Reason))
                .ForMember(d => d.TicketCategory, o => o.MapFrom(s => s.CategoryId));
            CreateMap<CloseIncidentInfo, SPSDataContracts.IncidentCloseInfo>()
                .ForMember(d => d.ClosingReason, o => o.MapFrom(s => s.Reason))
                .ForMember(d => d.TicketCategory, o => o.MapFrom(s => s.CategoryId));
        }
    }
}
