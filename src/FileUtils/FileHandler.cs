/*
 * Declares an empty handler class with only a parameterless constructor.
 */
namespace Utils.FileUtils
{
    public class FileHandler
    {
        public FileHandler()
        { 
        
        }
    }

}
