using System.Runtime.CompilerServices;

// 测试直接调用设备数据库的内部读写类
[assembly: InternalsVisibleTo("MacIosService.Tests")]
