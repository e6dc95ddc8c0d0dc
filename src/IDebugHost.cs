namespace Teeth
{
    // What the debug panel asks of the scene it runs in.
    public interface IDebugHost
    {
        bool InRun { get; }
        string Info { get; }
        void SkipTo(float time);
        void ProfileChanged();
    }
}
