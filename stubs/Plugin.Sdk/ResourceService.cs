// Стенд-ин Plugin.Sdk.Wpf.Services.ResourceService: WPF не воссоздается, поэтому Load
// лишь запоминает, какая тема загружена (в настоящем SDK это словари ресурсов WPF).
namespace Plugin.Sdk.Wpf.Services
{
    public abstract class ResourceService
    {
        protected abstract bool IsDarkTheme { get; }

        public string LoadedTheme { get; private set; }

        protected void Load()
        {
            LoadedTheme = IsDarkTheme ? "Dark" : "Light";
        }
    }
}
