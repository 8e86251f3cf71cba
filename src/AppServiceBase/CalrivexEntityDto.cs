/*
 * Data-transfer shapes: an entity id held either as a nullable struct key or as a string, and a
 * search criterion of a key field, keywords and two integer codes.
 */
namespace EldaRo.AppServiceBase
{
    public class CalrivexEntityDto<TPrimaryKey> : ICalrivexEntityDto<TPrimaryKey> where TPrimaryKey : struct
    {
        public TPrimaryKey? Id { get; set; }
    }
    
    public class CalrivexEntityDto : ICalrivexEntityDto
    {
        public string Id { get; set; }
    }

    public class MultiSearchDto
    {
        public virtual string KeyField { get; set; }
        public virtual string KeyWords { get; set; }
        public virtual int FieldType { get; set; }
        public virtual int ExpType { get; set; }
    }

}
