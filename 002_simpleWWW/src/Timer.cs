/*
 * Counts down a time in Update and, when it reaches zero, stops and invokes a delegate that takes
 * the Timer. createMethodParameters sets that delegate's parameter type, and startTimer arms the
 * countdown.
 */
using UnityEngine;

namespace simpleWWW
{
    public class Timer : MonoBehaviour {

        public delegate void onTimer(Timer timer);

        bool _elapsed = false;
        [SerializeField]
        float _timeRemain = 0.0f;
        [SerializeField]
        Delegate _delegator = new Delegate();

        public bool elapsed
        {
            get { return _elapsed; }
            set { _elapsed = value; }
        }

        public float timeRemain
        {
            get { return _timeRemain; }
            set { _timeRemain = value; }
        }

        public Delegate delegator
        {
            get { return _delegator; }
        }

        void Update()
        {
            // _elapsed acts as the running flag: true while counting down, cleared when the timer
            // fires or is stopped.
            if(!_elapsed)
            {
                return;
            }

            _timeRemain -= Time.deltaTime;

            // Fires once. For example, startTimer(2.0) with 0.5s frames goes 1.5, 1.0, 0.5, 0.0
            // and fires on the fourth frame, then stops counting.
            if(_timeRemain <= 0.0f)
            {
                onTimerEvent();
            }
        }

        void onTimerEvent()
        {
            _elapsed = false;

            onTimer onTick = _delegator.createDelegate<onTimer>();

            if (onTick != null)
                onTick(this);
        }

        public bool startTimer(float time)
        {
            // Zero or negative times are rejected and leave the current state unchanged.
            if (time <= 0.0f)
                return false;

            _timeRemain = time;
            _elapsed = true;

            return true;
        }

        public void stopTimer()
        {
            _elapsed = false;
        }

        public void destroyTimer()
        {
            // Removes only this component, not its GameObject.
            Destroy(this);
        }

        public void createMethodParameters()
        {
            _delegator.createMethodParamType();         
            _delegator.addMethodParamType(typeof(Timer));
        }
    }

}
