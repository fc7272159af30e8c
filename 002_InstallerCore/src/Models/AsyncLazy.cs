/*
 * Wraps an asynchronous factory so that it runs once, on a thread-pool thread, the first time the
 * value is requested. Callers can await the instance directly through GetAwaiter or
 * ConfigureAwait.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Installer.Core.Models {
    /// <summary>
    /// Represents async object initialized internally with only result.
    /// <para>
    /// <b>Source:</b> <see href="https://blogs.msdn.microsoft.com/pfxteam/2011/01/15/asynclazyt/"/>
    /// </para>
    /// </summary>
    public sealed class AsyncLazy<T>
    {
        private readonly Func<Task<T>>? _valueFactory;

        private Lazy<Task<T>> _lazyTask;

        public void Start()
            => _ = _lazyTask.Value;

        /// <summary>
        /// Swaps in a fresh Lazy so the next Start or await runs the factory again. Callers already
        /// awaiting keep the earlier task.
        /// </summary>
        public void Restart()
            => _lazyTask = new Lazy<Task<T>>(() => Task.Run(_valueFactory));

        public TaskAwaiter<T> GetAwaiter()
            => _lazyTask.Value.GetAwaiter();

        public ConfiguredTaskAwaitable<T> ConfigureAwait(bool continueOnCapturedContext)
            => _lazyTask.Value.ConfigureAwait(continueOnCapturedContext);


        public AsyncLazy(Func<Task<T>>? valueFactory)
        {
            _valueFactory = valueFactory;
            _lazyTask = new Lazy<Task<T>>(() => Task.Run(_valueFactory));
        }
    }
}
