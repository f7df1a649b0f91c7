/*
 * Plain data holder for a user: name, ID, active flag and in and out folders. The parameterless
 * constructor leaves every field at its default.
 */
namespace EdTrainer
{
    class ed2user
    {
        public string userName;
        public string userID;
        public string inFolder;
        public string outFolder;
        public bool isActive;
        public ed2user()
        {
        }
        public ed2user(string userName,string userID,bool isActive,string inFolder,string outFolder)
        {
            this.userName = userName;
            this.userID= userID;
            this.isActive = isActive;
            this.outFolder = outFolder;
            this.inFolder = inFolder;

        }
    }
}
