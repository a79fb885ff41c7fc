namespace Tracking4All
{
    public interface IModifier<DATA_TYPE>
    {
        bool Enabled { get; }

        void PreCalculate(float deltaTime, int dataCount);
        /// <summary>
        /// current, target and stayAlive are passed by ref, so changes here write through to the
        /// caller's data.
        /// </summary>
        void Modify(int dataIndex, ref DATA_TYPE current, ref DATA_TYPE target, ref bool stayAlive, float deltaTime);
        void PostCalculate(float deltaTime);
    }
}
