namespace GaltaRo.Shared
{
    public interface IDirty
    {
        bool IsDirty { get; set; }
    }

    /// <summary>
    /// IsDirty is set by every property change (see SetProperty).
    /// </summary>
    public class Entity : BaseNotify, IDirty
    {
        string _id;

        public string Id
        {
            get { return _id; }
            set { SetPropertyChanged(ref _id, value); }
        }

        public bool IsDirty { get; set; }
    }
}
