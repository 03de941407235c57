using System.Threading.Tasks;
using ZalvaZo.Models;

namespace ZalvaZo.Local.Repositories
{
    /// <summary>
    /// The login kept in the local database after a sign-in.
    /// </summary>
    public class LoginRepository
    {
        public Task<int> SaveLoginAsync(LogResult login)
        {
            return Task.FromResult(LocalDb.database.InsertOrReplace(login));
        }

        public int DropLogin()
        {
            return LocalDb.database.DeleteAll<LogResult>();
        }
    }
}
