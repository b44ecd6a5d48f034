// Stand-in for the game's server, plain: the settings of the in-memory server (StandInServer).
namespace GameServer
{
    public class ServerSettings
    {
        public int Port = 0;
        public int FirstDrawDelaySeconds = 60;
        public int SphereIntervalSeconds = 5;
        public int NextDrawDelaySeconds = 120;
        public int NbMaxGrids = 10;
        public int NbNoAdGrids = 0;
        public int CacheVersion = 1;
        public string Status = "STATUS_OK";
        public bool ForceBoot = false;
        public int Jackpot = 1000000;
        public int[] FixedResult = null;
        public int? Seed = null;
    }
}
