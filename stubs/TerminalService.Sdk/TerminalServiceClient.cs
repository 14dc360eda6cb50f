// Стенд-ин TerminalService.Sdk: сервер, пересылающий задачи на гостевой фронт, здесь недоступен,
// поэтому клиент пишет каждую принятую задачу одной строкой JSON в стандартный вывод.
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TerminalService.Sdk.Interfaces;

namespace TerminalService.Sdk.Interfaces
{
    public interface ITerminalService
    {
        Task CreateTaskAsync(Guid terminalId, string componentKey, string type, object data, int priorityResendData = 0);
    }
}

namespace TerminalService.Sdk
{
    public class TerminalServiceClient : ITerminalService
    {
        public Task CreateTaskAsync(Guid terminalId, string componentKey, string type, object data, int priorityResendData = 0)
        {
            Console.Out.WriteLine(JsonConvert.SerializeObject(new { terminalId, componentKey, type, priorityResendData, data }));
            return Task.CompletedTask;
        }
    }
}
