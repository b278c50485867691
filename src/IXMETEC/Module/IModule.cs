namespace IXMETEC.Module
{
    /// <summary>
    /// Module registered in ModuleManager. ClearAll calls Clear on every module.
    /// </summary>
    public interface IModule
    {
        void Clear();
    }
}
