namespace MacIosService
{
    public static class Program
    {
        /// <summary>
        /// 与 Agent 通讯的端口（第一个参数可改）
        /// </summary>
        public const int DefaultPort = 27015;

        public static void Main(string[] args)
        {
            ListenIphoneService service = new ListenIphoneService();
            service.IsHost = true;
            service.CreateService(args.Length > 0 ? int.Parse(args[0]) : DefaultPort);
            service.StartIos();
            service.Listen();
        }
    }
}
