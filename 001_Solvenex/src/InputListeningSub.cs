using UnityEngine;

namespace Solvenex
{
    /// <summary>
    /// This is the singleton notifier for input. Pressed, released and held each send a new
    /// InputListeningData with the device and the key.
    /// </summary>
    public class InputListeningSub : Subject
    {

        private static InputListeningSub m_instance;

        private InputListeningSub()
        {
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <returns>The instance.</returns>
        public static InputListeningSub GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new InputListeningSub();
            }

            return m_instance;
        }

        /// <summary>
        /// Notifies that a button was pressed.
        /// </summary>
        /// <param name="controller">Controller.</param>
        /// <param name="keyType">Key type.</param>
        public void ButtomPressed(InControl.InputDevice controller, InputController.KeyType keyType)
        {
            ObEvent oe = new ObEvent();
            InputListeningData data = new InputListeningData();
            data.controller = controller;
            data.input_key = keyType;

            oe.obj = data;
            oe.type = ObEventType.ButtomWasPressed;
            this.notify(oe);
        }

        /// <summary>
        /// Notifies that a button was released.
        /// </summary>
        /// <param name="controller">Controller.</param>
        /// <param name="keyType">Key type.</param>
        public void ButtomReleased(InControl.InputDevice controller, InputController.KeyType keyType)
        {
            ObEvent oe = new ObEvent();
            InputListeningData data = new InputListeningData();
            data.controller = controller;
            data.input_key = keyType;

            oe.obj = data;
            oe.type = ObEventType.ButtomReleased;
            this.notify(oe);
        }


        /// <summary>
        /// Notifies that a button is held down.
        /// </summary>
        /// <param name="controller">Controller.</param>
        /// <param name="keyType">Key type.</param>
        public void ButtomIsPressed(InControl.InputDevice controller, InputController.KeyType keyType)
        {
            // This can be sent every frame the button is held, and each call creates a new event
            // and data object.
            ObEvent oe = new ObEvent();
            InputListeningData data = new InputListeningData();
            data.controller = controller;
            data.input_key = keyType;

            oe.obj = data;
            oe.type = ObEventType.ButtomIsPressed;
            this.notify(oe);
        }


    }
}
