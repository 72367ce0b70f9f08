// Stand-in for MatBlazor (not served here): IMatToaster, its options and AddMatToaster, written from their callers in src/.
using Microsoft.Extensions.DependencyInjection;

namespace MatBlazor
{
    public enum MatToastType
    {
        Success,
        Danger
    }

    public enum MatToastPosition
    {
        BottomRight
    }

    public class MatToastConfiguration
    {
        public MatToastPosition Position { get; set; }
        public bool PreventDuplicates { get; set; }
        public bool NewestOnTop { get; set; }
        public bool ShowCloseButton { get; set; }
        public int MaximumOpacity { get; set; } = 100;
        public int ShowTransitionDuration { get; set; }
        public int VisibleStateDuration { get; set; } = 5000;
        public int HideTransitionDuration { get; set; }
        /// <summary>
        /// This stub stores the setting but never reads it, so Toasts keeps every toast added,
        /// while in MatBlazor it caps how many toasts show at once. Position, ShowCloseButton,
        /// MaximumOpacity and ShowProgressBar are likewise only stored here.
        /// </summary>
        public int MaxDisplayedToasts { get; set; } = 5;
        public bool ShowProgressBar { get; set; }
    }

    public class MatToastOptions
    {
        public bool RequireInteraction { get; set; }
        public Func<MatToast, Task> Onclick { get; set; }
    }

    public class MatToast
    {
        public string Message { get; init; }
        public string Title { get; init; }
        public MatToastType Type { get; init; }
        public MatToastOptions Options { get; } = new();
    }

    public interface IMatToaster
    {
        MatToastConfiguration Configuration { get; }
        IReadOnlyList<MatToast> Toasts { get; }
        event Action Changed;
        MatToast Add(string message, MatToastType type, string title = null, Action<MatToastOptions> configure = null);
        void Remove(MatToast toast);
        void Clear();
    }

    public class MatToaster : IMatToaster
    {
        private readonly List<MatToast> toasts = new();

        public MatToaster(MatToastConfiguration configuration)
        {
            Configuration = configuration;
        }

        public MatToastConfiguration Configuration { get; }
        public IReadOnlyList<MatToast> Toasts
        {
            get
            {
                lock (toasts)
                {
                    return toasts.ToList();
                }
            }
        }
        public event Action Changed;

        public MatToast Add(string message, MatToastType type, string title = null, Action<MatToastOptions> configure = null)
        {
            MatToast toast = new() { Message = message, Title = title, Type = type };
            configure?.Invoke(toast.Options);
            lock (toasts)
            {
                if (Configuration.PreventDuplicates && toasts.Any(t => t.Message == message && t.Title == title && t.Type == type))
                {
                    return null;
                }
                toasts.Insert(Configuration.NewestOnTop ? 0 : toasts.Count, toast);
            }
            if (!toast.Options.RequireInteraction)
            {
                int shown = Configuration.ShowTransitionDuration + Configuration.VisibleStateDuration + Configuration.HideTransitionDuration;
                _ = Task.Delay(shown).ContinueWith(_ => Remove(toast), TaskScheduler.Default);
            }
            Changed?.Invoke();
            return toast;
        }

        public void Remove(MatToast toast)
        {
            lock (toasts)
            {
                toasts.Remove(toast);
            }
            Changed?.Invoke();
        }

        public void Clear()
        {
            lock (toasts)
            {
                toasts.Clear();
            }
            Changed?.Invoke();
        }
    }

    public static class MatToasterServiceCollectionExtensions
    {
        public static IServiceCollection AddMatToaster(this IServiceCollection services, Action<MatToastConfiguration> configure)
        {
            MatToastConfiguration configuration = new();
            configure(configuration);
            return services.AddScoped<IMatToaster>(_ => new MatToaster(configuration));
        }
    }
}
