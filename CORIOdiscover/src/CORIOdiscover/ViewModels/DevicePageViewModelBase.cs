/*
 * Base for the pages shown inside a DeviceViewModel. It holds a back-reference to that parent and
 * a ShowDebug flag that raises change notifications. Subclasses react to being shown or left by
 * overriding OnEnter and OnExit.
 */
using CORIOmaster.Core.Device;
using CORIOmaster.ViewModels;
using CORIOmaster.ViewModels.Commanding;


namespace CORIOdiscover.ViewModels
{
    public abstract class DevicePageViewModelBase : CMViewModelBase
    {
        public bool  ShowDebug
        {
            get
            {
                return _showDebug;
            }
            set
            {
                _showDebug = value;
                OnPropertyChanged(nameof(ShowDebug));
            }
        }
        private bool _showDebug;
        public DevicePageViewModelBase(DeviceViewModel parent) : base ()
        {
            Parent = parent;
        }

        private DeviceViewModel _parent;
        public DeviceViewModel Parent
        {
            get { return _parent; }            
            set { 
                _parent = value;
                OnPropertyChanged("Parent");
            }
        }

        /// <summary>
        /// Public entry points that only forward to the overridable hooks, whose defaults do
        /// nothing.
        /// </summary>
        public void Enter()
        {
            OnEnter();
        }
        protected virtual void OnEnter() { }
        public void Exit()
        {
            OnExit();
        }
        protected virtual void OnExit() { }
    }

}
