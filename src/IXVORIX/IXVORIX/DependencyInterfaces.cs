// Services the platform head provides through DependencyService (here: the start program).

namespace IXVORIX.DependencyInterfaces
{
    /// <summary>
    /// The platform head implements these and registers them with DependencyService before the app
    /// is created.
    /// </summary>
    public interface IUniqueAppID
    {
        string GetCurrentUniqueAppID();
    }

    public interface IStoreReview
    {
        void RequestAppReview();
    }

    public interface IBrightnessService
    {
        float GetBrightness();
        void SetBrightness(float brightness);
    }
}
