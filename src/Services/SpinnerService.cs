namespace CyteNix.Services
{
    /// <summary>
    /// The busy overlay of a circuit, drawn by the layout's Spinner. A delayed Show appears only
    /// if no Hide or other Show came in the meantime, so quick work shows no flicker.
    /// </summary>
    public class SpinnerService
    {
        private int shown;

        public event Action OnChange;

        public bool IsVisible { get; private set; }
        public string Text { get; private set; }

        public async Task Show(string text, int delay = 0)
        {
            int ticket = ++shown;
            Text = text;
            if (delay > 0)
            {
                await Task.Delay(delay);
            }
            if (ticket == shown)
            {
                IsVisible = true;
                OnChange?.Invoke();
            }
        }

        public void Update(string text)
        {
            Text = text;
            OnChange?.Invoke();
        }

        public void Hide()
        {
            shown++;
            IsVisible = false;
            OnChange?.Invoke();
        }
    }
}
