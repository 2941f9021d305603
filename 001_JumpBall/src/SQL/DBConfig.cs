/*
 * Holds the database file name as a reassignable static string.
 */
namespace SQL
{
    public class DBConfig
    {
        public static string DB_NAME = "jumpball.db";
    }
}
