/*
 * Drives one AI participant by choosing among behaviour modes. Every type in ModeBase's assembly
 * whose direct base is ModeBase is instantiated with the AI controller. Each is wrapped in a
 * ModeClass that holds its timing and last score. Three handlers on the server main update run in
 * order each tick: CalcDesirablility refreshes scores that are due, GetMaxDesirablilityMode
 * switches to the top-scoring mode, and Think lets the active mode act. Destroy, raised by the
 * participant's OnDestory event, unhooks all of them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace JumpBall.Master
{
    public class ModeManager : ClientAIControllerReferenceBase
    {
        private List<ModeClass> modeList = new List<ModeClass>();

        private Logger Logger = LogManager.GetLogger(typeof(ModeManager));

        private Type[] _modeTypes;
        private int modeListLength;
        private ModeClass lastMode;
        public ModeManager(ClientAIController clientAIController)
            : base(clientAIController)
        {
            // Each mode type needs a constructor that takes a ClientAIController.
            var arg = new object[] { clientAIController };
            foreach (var modeType in modeTypes)
            {
                var modeClass =
                    new ModeClass((ModeBase)Activator.CreateInstance(modeType, arg));
                // Random.Next excludes the upper bound, so each mode waits between 700 and 1749 ms
                // after game start before it is first scored.
                modeClass.startDelay = Plugin.Random.Next(700, 1750);
                modeClass.lastCalcDesirablilityTime = modeClass.startDelay;
                modeList.Add(modeClass); ;
            }
            modeListLength = modeList.Count;
            // Event handlers run in subscription order: scores are refreshed, then a mode is
            // chosen, then the active mode thinks.
            Plugin.OnServerMainUpdate += CalcDesirablility;
            Plugin.OnServerMainUpdate += GetMaxDesirablilityMode;
            Plugin.OnServerMainUpdate += Think;

            clientAIController.clientAIParticipant.OnDestory += Destroy;
        }

        bool isPrintDebug;

        private Type[] modeTypes
        {
            get
            {
                // Cached per ModeManager instance, so the reflection scan runs once per AI.
                if (_modeTypes == null)
                {
                    _modeTypes = GetChildTypes(typeof(ModeBase));
                }
                return _modeTypes;
            }
        }

        private static Type[] GetChildTypes(Type parentType)
        {
            List<Type> list = new List<Type>();
            var thisAssembly = Assembly.GetAssembly(parentType);
            var types = thisAssembly.GetTypes();


            foreach (Type t in types)
            {
                // Only direct subclasses match. A type deriving from another ModeBase subclass is
                // not picked up.
                if (t.BaseType == parentType)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        public void Destroy()
        {
            Plugin.OnServerMainUpdate -= Think;
            Plugin.OnServerMainUpdate -= GetMaxDesirablilityMode;
            Plugin.OnServerMainUpdate -= CalcDesirablility;
            clientAIController.clientAIParticipant.OnDestory -= Destroy;
        }

        ModeClass activeMode;
        void GetMaxDesirablilityMode()
        {
            // Ties keep the earlier mode in the list because the comparison is strict.
            float maxDesirablility = -1e10f;
            ModeClass maxDesirablilityMode = null;
            for (int i = 0; i < modeListLength; i++)
            {
                ModeClass m = modeList[i];
                if (m.lastCalcDesirablility > maxDesirablility)
                {
                    maxDesirablility = m.lastCalcDesirablility;
                    maxDesirablilityMode = m;
                }
            }

            // A switch happens only when the best score is at least 0. Because scores start at -1,
            // no mode is entered until one has been scored. Example: active melee at 0.13 and
            // ranged at 0.25 means melee is left and ranged is entered.
            if (activeMode != maxDesirablilityMode && maxDesirablility >= 0)
            {
                LeaveMode(activeMode);
                EnterMode(maxDesirablilityMode);
            }
        }

        /// <summary>
        /// 计算每个模式的动机
        /// </summary>
        void CalcDesirablility()
        {
            // While the AI cannot act or is dead, no scores change, so the previous scores keep
            // steering GetMaxDesirablilityMode.
            if (!clientAIController.IsActionable || clientAIController.clientAIParticipant.BallStateMachine.ActiveState == clientAIController.clientAIParticipant.BallStateMachine.DeadState)
            {
                return;
            }

            int nowTime = ClientPhotonNetwork.ServerTimestamp;
            for (int i = 0; i < modeListLength; i++)
            {
                ModeClass m = modeList[i];
                // Example: with an interval of 1000 ms, last scored at 5000 and now 5600, the mode
                // is skipped.
                if (m.IsCalcedDesirablility && nowTime - m.lastCalcDesirablilityTime < m.Mode.calcDesirablilityIntervalMs)
                {
                    // 代表最近计算过
                    continue;
                }

                // The start delay is measured from the game start time.
                if (nowTime - Plugin.ClientGameController.GameStartTime <= m.startDelay)
                {
                    continue;
                }
                m.IsCalcedDesirablility = true;
                m.lastCalcDesirablilityTime = nowTime;
                m.lastCalcDesirablility = m.Mode.GetDesirablility();
            }
        }

        private void LeaveMode(ModeClass modeClass)
        {
            if (modeClass == null)
            {
                return;
            }

            // Clearing the flag makes the left mode be rescored on the next tick, ignoring its
            // interval.
            modeClass.IsCalcedDesirablility = false;
            modeClass.Mode.End();

        }

        /// <summary>
        /// Clears the flag, then sets activeMode before Start runs.
        /// </summary>
        private void EnterMode(ModeClass modeClass)
        {
            if (modeClass == null)
            {
                return;
            }
            modeClass.IsCalcedDesirablility = false;
            activeMode = modeClass;
            modeClass.Mode.Start();
        }

        /// <summary>
        /// Runs only the active mode, and only while the game is not over and the AI is alive and
        /// actionable.
        /// </summary>
        void Think()
        {
            if (this.ClientGameController.IsGameOver)
            {
                return;
            }
            if (activeMode == null)
            {
                return;
            }

            if (clientAIController.clientAIParticipant.BallStateMachine.ActiveState == clientAIController.clientAIParticipant.BallStateMachine.DeadState)
            {
                return;
            }
            if (!clientAIController.IsActionable)
            {
                return;
            }

            activeMode.Mode.Think();

        }

        /// <summary>
        /// Per-mode bookkeeping: whether it has been scored, when it was last scored, its last
        /// score and its start delay.
        /// </summary>
        class ModeClass
        {
            private readonly ModeBase mode;
            public bool IsCalcedDesirablility = false;
            public int lastCalcDesirablilityTime = ClientPhotonNetwork.ServerTimestamp;
            /// <summary>
            /// Starts below the 0 threshold used by GetMaxDesirablilityMode.
            /// </summary>
            public float lastCalcDesirablility = -1f;
            /// <summary>
            /// Replaced by a random delay in the ModeManager constructor.
            /// </summary>
            public int startDelay = 200; //ms

            public ModeClass(ModeBase mode)
            {
                this.mode = mode;
            }

            public ModeBase Mode
            {
                get { return mode; }
            }

        }
    }


}
