/*
 * Registers an AutoMapper map that turns a FeedbackServerException into a FaultException carrying
 * only its message.
 */
using System.ServiceModel;
using AutoMapper;

namespace talnerex.ServiceManager.BizLogic.Components
{
    public class FaultProfile : Profile
    {
        public FaultProfile()
        {
            CreateMap<FeedbackServerException, FaultException>()
                .ConstructUsing(ex => new FaultException(ex.Message));
        }
    }
}
