/*
 * Status fields shared by every response DTO and read by BaseModel's checks.
 */
namespace CyneLor.Data
{

    public class BaseDTO
    {
        public string error { get; set; }
        public string message { get; set; }
        public bool state { get; set; }
    }
}
