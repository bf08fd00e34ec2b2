namespace LORRIRIA.Chart.CustomMenu
{
    /// <summary>
    /// This viewmodel represents one command in the command editor. Visible is false while the
    /// command is already placed in the selected profile.
    /// </summary>
    public class ItemVM : NodeVM
    {
        private bool _visible = true;

        public ItemVM(ItemDescriptor descriptor)
        {
            Descriptor = descriptor;
            Name = descriptor.Name;
        }

        public ItemDescriptor Descriptor { get; private set; }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (value == _visible) return;
                _visible = value;
                OnPropertyChanged("Visible");
            }
        }

        public override NodeVM DeepClone()
        {
            return new ItemVM(Descriptor);
        }
    }
}
