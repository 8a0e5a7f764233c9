/*
 * Maps an object to another type with AutoMapper, building a fresh configuration holding just the
 * TSource-to-TDestination map on every call.
 */
using AutoMapper;

namespace WebTicketing.API.Util
{
    public class Mapper
    {
        public static TDestination AutoMap<TSource, TDestination>(TSource source)
          where TSource : class
          where TDestination : class
        {
            var config = new MapperConfiguration(cfg => { cfg.CreateMap<TSource, TDestination>(); });
            IMapper mapper = config.CreateMapper();
            return mapper.Map<TDestination>(source);
        }
    }
}
