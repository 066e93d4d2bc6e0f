/*
 * Each playfield update chooses the nearest target: the first entry of AsteroidsByDistance,
 * replaced by the saucer when the saucer is closer. The bot then steers toward it and fires. It
 * jumps to hyperspace when the target is within 45 units and thrusts when it is farther than 400.
 * Keys are released and rebuilt on every call, and the new set is published through OnChangeKeys.
 */
using System;
using Framework1;

namespace Bot1Alpha
{
    public class Bot : BotPluginTemplate
    {
        Playfield thePlayfield;
        /// <summary>
        /// Reused across calls, so the keys pushed in the previous update decide whether firing is
        /// allowed in this one.
        /// </summary>
        KeySet theCurrentKeys = new KeySet();

        public Bot()
        {
            LogOutput.LogInfo("Bot1Alpha", "Starting Bot1Alpha");
        }

        public override void UpdatePlayfield(Playfield playfield)
        {
            thePlayfield = playfield;
            // Fire is never pressed in two consecutive updates: if the last update pushed it, this
            // one skips it.
            bool fireTorpedo = true;
            if (theCurrentKeys.IsPushed(KeySet.Keys.Fire))
            {
                fireTorpedo = false;
            }
            // Releasing must follow the IsPushed check, or the previous fire state would be lost.
            theCurrentKeys.ReleaseKeys();

            // 1. Find target
            if (thePlayfield.ShipPresent)
            {
                Sprite target = null;
                Point2D directionToTarget = null;
                if (thePlayfield.AsteroidsByDistance.Count > 0)
                {
                    target = thePlayfield.AsteroidsByDistance[0];
                    directionToTarget = target.Position - thePlayfield.ShipSprite.Position;
                }
                if (thePlayfield.SaucerPresent)
                {
                    // The null check short-circuits, so directionToTarget, which is still null
                    // when there are no asteroids, is never dereferenced.
                    if (target == null || (thePlayfield.SaucerSprite.Position - thePlayfield.ShipSprite.Position).Abs() < directionToTarget.Abs())
                    {
                        target = thePlayfield.SaucerSprite;
                        directionToTarget = target.Position - thePlayfield.ShipSprite.Position;
                        LogOutput.LogDebug("Bot1Alpha", "Targetting ufo");
                    }
                }
                if (target != null)
                {
                    LogOutput.LogDebug("Bot1Alpha", "Target position: " + target.Position.ToString());
                    LogOutput.LogDebug("Bot1Alpha", "Distance: " + directionToTarget.ToString());

                    // 2. Turn towards target
                    if (Math.Sin(thePlayfield.ShipSprite.Phi - directionToTarget.Phi()) > 0)
                    {
                        // Sine of heading minus bearing picks the side. For example, Phi 0.5
                        // against bearing 0.2 gives sin(0.3) > 0, so Left is pushed.
                        theCurrentKeys.PushKey(KeySet.Keys.Left);
                    }
                    else
                    {
                        theCurrentKeys.PushKey(KeySet.Keys.Right);
                    }

                    // 3. Handle actions
                    if (directionToTarget.Abs() < 45)
                    {
                        theCurrentKeys.PushKey(KeySet.Keys.HyperSpace);
                    }
                    if (fireTorpedo)
                    {
                        theCurrentKeys.PushKey(KeySet.Keys.Fire);
                    }
                    if (directionToTarget.Abs() > 400)
                    {
                        theCurrentKeys.PushKey(KeySet.Keys.Thrust);
                    }
                }
            }

            // Keys are sent even when no ship or target exists, so the released, empty set is
            // published.
            ChangeKeysEventArgs args = new ChangeKeysEventArgs();
            args.keys = theCurrentKeys;
            OnChangeKeys(args);
        }

        public override string ToString()
        {
            return "Bot1Alpha";
        }
    }
}
