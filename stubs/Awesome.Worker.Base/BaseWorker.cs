// Стенд-ин Awesome.Worker.Base (библиотека разработчика, не публикуется в реестрах):
// после Start() вызывает Elapsed() каждый интервал (первый раз через один интервал), логируя его ошибки.
using System;
using System.Threading;
using Serilog;

namespace Awesome.Worker.Base
{
    public abstract class BaseWorker : IDisposable
    {
        private readonly TimeSpan _interval;
        private Timer _timer;

        protected BaseWorker(string name, TimeSpan interval, ILogger logger)
        {
            _interval = interval;
            Logger = logger.ForContext("Worker", name);
        }

        protected ILogger Logger { get; }

        public abstract void Elapsed();

        public void Start()
        {
            _timer = new Timer(_ => Run(), null, _interval, _interval);
        }

        private void Run()
        {
            try
            {
                Elapsed();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Воркер выдал ошибку: {ErMsg}", e.Message);
            }
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }
    }
}
