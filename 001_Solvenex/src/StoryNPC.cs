/*
 * Base for story characters that the player can drive through input events. Start records whether
 * a joystick is connected. PlayerCtrl subscribes to InputListeningSub, sets the game buttons and
 * switches the input layer to Listener. PlayerEndCtrl and OnDestroy unsubscribe. onNotify unpacks
 * press and release events and passes the key to ButtomPressed and ButtomReleased, which do
 * nothing here and are meant to be overridden.
 */
using UnityEngine;



namespace Solvenex

{
    public class StoryNPC : Creature, Observer

    {

        protected bool isUseJoystick;







        protected override void Start()

        {

            base.Start();



            // A joystick counts only if the first reported name is non-empty, since Unity can
            // report a disconnected pad as an empty string.
            if (Input.GetJoystickNames().Length > 0 && Input.GetJoystickNames()[0] != "")

            {

                //手柄控制

                isUseJoystick = true;

            }

            else

            {

                //键鼠控制



                isUseJoystick = false;

            }





        }



        public void onNotify(ObEvent obEvent)

        {

            ObEventType _en = obEvent.type;

            // Event types other than press and release are ignored.
            switch (_en)

            {



                case ObEventType.ButtomWasPressed:

                    InputListeningData new_d = (InputListeningData)obEvent.obj;



                    ButtomPressed(new_d.input_key);

                    break;

                case ObEventType.ButtomReleased:

                    InputListeningData new_d_2 = (InputListeningData)obEvent.obj;

                    ButtomReleased(new_d_2.input_key);

                    break;







            }

        }





  



        protected override void OnDestroy()

        {

            base.OnDestroy();



            // Unsubscribes on destroy, so the input subject does not keep notifying a destroyed
            // NPC.
            ClearSelfFromSub();



        }





        //从消息中心中清楚自己

        public void ClearSelfFromSub()

        {

            InputListeningSub.GetInstance().removeObserver(this);

        }





        protected virtual void ButtomPressed(InputController.KeyType key)

        {



        }



        protected virtual void ButtomReleased(InputController.KeyType key)

        {

           



        }







        virtual public void PlayerCtrl()

        {

            InputListeningSub.GetInstance().addObserver(this);



            ddSystem.menuInputCtrl.SetGameButtom();



            ddSystem.inputCtrl.inputLayer = InputController.InputLayer.Listener;



        }

        virtual public void PlayerEndCtrl()

        {

            InputListeningSub.GetInstance().removeObserver(this);



        }

    }

}
