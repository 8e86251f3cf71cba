namespace EldaRo.AppServiceBase
{
    /// <summary>
    /// Entity DTO with a string primary key.
    /// </summary>
    public interface ICalrivexEntityDto
    {
        string Id { get; set; }
    }

    /// <summary>
    /// Entity DTO with a nullable value-type primary key.
    /// </summary>
    public interface ICalrivexEntityDto<TPrimaryKey> where TPrimaryKey : struct
    {
        /// <summary>
        /// Nullable, so the DTO can carry no key even though the key is a value type.
        /// </summary>
        TPrimaryKey? Id { get; set; }
    }

}
