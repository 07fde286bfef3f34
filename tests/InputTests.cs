/*
 * Checks the legacy input types against the static StatusStorage. After one LateUpdate of
 * MessageHandler, the values given to its static setters show up in the store, a key set Down
 * reads Hold, and a key set Up reads None with value 0. Axis reports a release only on the second
 * IsRelease call after it returns to rest. Both Axis and CTransform rebuild their values from
 * their own ToStream bytes, and each refuses a buffer one byte short by returning 0. CTransform's
 * IsChange reports each change a single time.
 */
using MultiplyChannel;
using UnityEngine;
using Xunit;

namespace MultiplyChannel.Tests
{
    public class InputTests
    {
        [Fact]
        public void MessageHandlerFillsTheStoreAndTurnsDownToHoldAndUpToNone()
        {
            GameObject input = new GameObject("MessageHandler");
            input.AddComponent<MessageHandler>();
            // Key 0 is given no value and reads Value 1 after LateUpdate; key 1, set Up with 0.5,
            // reads 0.
            MessageHandler.SetKey(0, KeyState.Down);
            MessageHandler.SetKey(1, KeyState.Up, 0.5f);
            MessageHandler.SetAxis(2, 0.5f, -1);
            MessageHandler.SetTrackerPosition(3, new Vector3(1, 2, 3));
            MessageHandler.SetTrackerRotation(3, new Quaternion(0, 1, 0, 0));
            MessageHandler.SetTrackerMoveVelocity(4, new Vector3(4, 5, 6));
            MessageHandler.SetTrackerRotationVelocity(4, new Quaternion(1, 0, 0, 0));
            MessageHandler.SetTrackerDeltaTimeVelocity(4, 0.25f);
            MessageHandler.SetTrackerMoveAcceleration(5, new Vector3(7, 8, 9));
            MessageHandler.SetTrackerRotationAcceleration(5, new Quaternion(0, 0, 1, 0));
            MessageHandler.SetTrackerDeltaTimeAcceleration(5, 0.5f);
            // SetTrackerTransform sets position and rotation together, as the two separate setters
            // do for tracker 3.
            MessageHandler.SetTrackerTransform(6, new Vector3(3, 2, 1), new Quaternion(0, 0, 1, 0));

            // Sent to this one object only, so just MessageHandler's LateUpdate runs before the
            // store is read.
            input.SendMessage("LateUpdate");

            Assert.Equal(KeyState.Hold, StatusStorage.s_keys[0].State);
            Assert.Equal(1, StatusStorage.s_keys[0].Value);
            Assert.Equal(KeyState.None, StatusStorage.s_keys[1].State);
            Assert.Equal(0, StatusStorage.s_keys[1].Value);
            // Assert.Equal compares these stub structs with Equals, which they don't override, so
            // each float must match exactly rather than within the approximate == tolerance.
            Assert.Equal(new Vector2(0.5f, -1), StatusStorage.s_Axises[2].axis);
            Assert.Equal(new Vector3(1, 2, 3), StatusStorage.s_Trackers[3].Position);
            Assert.Equal(new Quaternion(0, 1, 0, 0), StatusStorage.s_Trackers[3].Rotation);
            Assert.Equal(new Vector3(4, 5, 6), StatusStorage.s_Trackers[4].MoveVelocity);
            Assert.Equal(new Quaternion(1, 0, 0, 0), StatusStorage.s_Trackers[4].RotationVelocity);
            Assert.Equal(0.25f, StatusStorage.s_Trackers[4].DeltaTimeVelocity);
            Assert.Equal(new Vector3(7, 8, 9), StatusStorage.s_Trackers[5].MoveAcceleration);
            Assert.Equal(new Quaternion(0, 0, 1, 0), StatusStorage.s_Trackers[5].RotationAcceleration);
            Assert.Equal(0.5f, StatusStorage.s_Trackers[5].DeltaTimeAcceleration);
            Assert.Equal(new Vector3(3, 2, 1), StatusStorage.s_Trackers[6].Position);
            Assert.Equal(new Quaternion(0, 0, 1, 0), StatusStorage.s_Trackers[6].Rotation);
        }

        [Fact]
        public void AxisIsReleasedOnTheSecondReleasedCallAndRoundTrips()
        {
            Axis axis = new Axis();
            // An x of 0.5 is off rest, so the first IsRelease gives false.
            axis.Set(0.5f, 0);
            Assert.False(axis.IsRelease());
            axis.Set(0, 0);
            // After the axis goes back to (0, 0), the first IsRelease call still gives false and
            // the next gives true, so the answer depends on how often it has been asked.
            Assert.False(axis.IsRelease());
            Assert.True(axis.IsRelease());

            axis.Set(0.25f, -0.75f);
            Axis copy = new Axis();
            // Eight bytes hold the two floats, and FromStream returns the number of bytes it used.
            Assert.Equal(8, copy.FromStream(axis.ToStream(), 0, 8));
            Assert.Equal(axis.axis, copy.axis);
            // Seven bytes are one short, so nothing is read, 0 is returned, and the copy keeps the
            // axis it already had.
            Assert.Equal(0, copy.FromStream(new byte[7], 0, 7));
            Assert.Equal(axis.axis, copy.axis);
        }

        [Fact]
        public void CTransformReportsEachChangeOnceAndRoundTripsItsFields()
        {
            CTransform transform = new CTransform();
            // Reading IsChange clears it, so a new CTransform counts as changed on the first read
            // only.
            Assert.True(transform.IsChange);
            Assert.False(transform.IsChange);
            transform.SetPosition(1, 2, 3);
            Assert.True(transform.IsChange);
            // Setting the position it already has is no change.
            transform.SetPosition(1, 2, 3);
            Assert.False(transform.IsChange);

            transform.SetRotation(0, 0.6f, 0, 0.8f);
            transform.SetMoveVelocity(new Vector3(4, 5, 6));
            transform.SetMoveAcceleration(new Vector3(7, 8, 9));
            transform.SetRotationVelocity(new Quaternion(0.6f, 0, 0, 0.8f));
            transform.SetRotationAcceleration(new Quaternion(0, 0, 0.6f, 0.8f));
            transform.DeltaTimeVelocity = 0.25f;
            transform.DeltaTimeAcceleration = 0.5f;
            CTransform copy = new CTransform();
            // 92 matches the fields compared below as 4-byte floats: three vectors (9), three
            // quaternions (12) and two delta times (2), 23 × 4 = 92.
            Assert.Equal(92, copy.FromStream(transform.ToStream(), 0, 92));
            Assert.Equal(transform.Position, copy.Position);
            Assert.Equal(transform.MoveVelocity, copy.MoveVelocity);
            Assert.Equal(transform.MoveAcceleration, copy.MoveAcceleration);
            Assert.Equal(transform.Rotation, copy.Rotation);
            Assert.Equal(transform.RotationVelocity, copy.RotationVelocity);
            Assert.Equal(transform.RotationAcceleration, copy.RotationAcceleration);
            Assert.Equal(0.25f, copy.DeltaTimeVelocity);
            Assert.Equal(0.5f, copy.DeltaTimeAcceleration);

            // 91 bytes, one short, gives 0.
            Assert.Equal(0, new CTransform().FromStream(new byte[91], 0, 91));
        }
    }
}
