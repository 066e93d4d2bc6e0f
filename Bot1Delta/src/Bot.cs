/*
 * Drives a ship bot: on each frame it picks a target, aims using a predicted intercept angle, and
 * requests turn, fire and thrust keys. UpdatePlayfield stores the frame's playfield in
 * thePlayfield, and CollisionCourse and CollisionDetection read that field, so they are only valid
 * once it is set. Each frame the key set is released, rebuilt from the decisions, then sent
 * through OnChangeKeys, followed by a status holding the target lists through OnChangeBotStatus.
 * UpdateCurrentKeys records the keys last reported, and the next UpdatePlayfield uses them to
 * decide whether Fire may be requested.
 */
using System;

using Framework1;

namespace Bot1Delta {
    public class Bot : BotPluginTemplate {
      /// <summary>
      /// Radii used in overlap tests, picked from a sprite's HitRadius: 14 maps to small, 15 to
      /// medium, and any other value to big.
      /// </summary>
      private const double BIG_ASTEROID_RADIUS = 32;
      private const double MEDIUM_ASTEROID_RADIUS = 16;
      private const double SMALL_ASTEROID_RADIUS = 8;
      private const double SHIP_RADIUS = 16;
      private const double UFO_RADIUS = 8;

      /// <summary>
      /// Upper bound in frames on an intercept time; solutions at or beyond it are rejected.
      /// </summary>
      private const double MAX_T = 90;

      /// <summary>
      /// How many entries from the start of AsteroidsByDistance CollisionDetection examines.
      /// </summary>
      private const int N_COLLISION_DETECTION = 5;
      /// <summary>
      /// Frames of straight-line lookahead used by CollisionDetection.
      /// </summary>
      private const double N_COLLISION_FRAME_PREDICTION = 5;
      /// <summary>
      /// Horizon in frames used to count how many world wraps CollisionCourse must test.
      /// </summary>
      private const int N_COLLISION_PREDETECTION_FRAMES = 300;

      public Bot() {
          LogOutput.LogInfo(this.ToString(), "Starting Bot1Delta");
      }
      
      private Playfield thePlayfield;

      /// <summary>
      /// The keys that were last reported as pressed
      /// </summary>
      private KeySet theLastPressedKeys = new KeySet();

      /// <summary>
      /// This should store the keys that your Bot want to hold in the UpdatePlayfield method
      /// </summary>
      private KeySet theCurrentKeys = new KeySet();


      /// <summary>
      /// Solves |Δp + v_target·t| = 8·t for the time a shot at 8 units per frame meets a target
      /// moving in a straight line. That gives (v_t² − 8²)t² + 2(Δp·v_t)t + |Δp|² = 0, whose roots
      /// are p ± q. Only p + q is used, and the result is X = firing angle and Y = time, or null
      /// when t1 is outside (0, MAX_T). A negative discriminant makes q NaN, and every NaN
      /// comparison fails, so null is returned. Example: a still target 80 away gives p = 0, q =
      /// √(6400/64) = 10, and t1 = 10.
      /// </summary>
      private Point2D CalculatePhiAndT(Point2D targetPosition, Point2D targetSpeed, Point2D shipPosition) {
        var v_target = targetSpeed.Abs();
        var v_target_x = targetSpeed.X;
        var v_target_y = targetSpeed.Y;

        var v_projectile = 8.0;

        var delta_p_x = (targetPosition - shipPosition).X;
        var delta_p_y = (targetPosition - shipPosition).Y;
        var delta_p = (targetPosition - shipPosition).Abs();

        var p = -1 / (v_target * v_target - v_projectile * v_projectile) * (delta_p_x * v_target_x + delta_p_y * v_target_y);
        var q = Math.Sqrt(p * p - delta_p * delta_p / (v_target * v_target - v_projectile * v_projectile));

        var t1 = p + q;

        if (0 < t1 && t1 < MAX_T) {
          // (Δp + v_target·t1)/(8·t1) is the unit vector toward the meeting point; its atan2 is
          // the firing angle.
          var v1_x = delta_p_x / (v_projectile * t1) + v_target_x / v_projectile;
          var v1_y = delta_p_y / (v_projectile * t1) + v_target_y / v_projectile;
          var phi = Math.Atan2(v1_y, v1_x);

          return new Point2D(phi, t1);
        }

        return null;
      }

      /// <summary>
      /// Returns null when the target's speed is unknown, because the intercept needs a velocity.
      /// </summary>
      private Point2D CalculatePhiAndT(Sprite target, Point2D shipPosition) {

        if (target.SpeedKnown) {
          return CalculatePhiAndT(target.Position, target.Speed, shipPosition);
        }

        return null;
      }

      /// <summary>
      /// Returns the truncated frame count until the asteroid's straight path comes closest to the
      /// ship, if that gap is under the sum of the two radii, otherwise -1. The world wraps, so
      /// copies of the ship shifted by whole world sizes in the asteroid's direction of travel are
      /// also tested.
      /// </summary>
      private int CollisionCourse(Sprite target) {

        if (target.SpeedKnown && thePlayfield.ShipPresent) {
          var asteroid_radius = BIG_ASTEROID_RADIUS;
          // Checking size of asteroid...
          if (target.HitRadius == 14) {
            asteroid_radius = SMALL_ASTEROID_RADIUS;
          }
          if (target.HitRadius == 15) {
            asteroid_radius = MEDIUM_ASTEROID_RADIUS;
          }

          // Counts wraps possible within the horizon, plus one for the unshifted ship. Example: if
          // |Speed.X|·300 equals 1.5 world widths, nx = ceil(1.5) + 1 = 3.
          int nx = (int) Math.Ceiling(Math.Abs(target.Speed.X) * N_COLLISION_PREDETECTION_FRAMES / Playfield.WORLD_WIDTH) + 1;
          int ny = (int) Math.Ceiling(Math.Abs(target.Speed.Y) * N_COLLISION_PREDETECTION_FRAMES / Playfield.WORLD_HEIGHT) + 1;

          for (int i_x = 0; i_x < nx; i_x++) {
            for (int i_y = 0; i_y < ny; i_y++) {
              var ship_virt_pos = thePlayfield.ShipSprite.Position + new Point2D(i_x * Playfield.WORLD_WIDTH * Math.Sign(target.Speed.X), i_y * Playfield.WORLD_HEIGHT * Math.Sign(target.Speed.Y));

              // Projects the ship offset onto the velocity and divides by |v|² to get the time of
              // closest approach; distance is the gap at that time.
              var t = ((ship_virt_pos) - target.Position) * target.Speed / (target.Speed.Abs() * target.Speed.Abs());
              var distance = (target.Speed * t + (target.Position - ship_virt_pos)).Abs();

              if (t > 0 && distance < asteroid_radius + SHIP_RADIUS) {
                LogOutput.LogDebug(this.ToString(), "Asteroid on collision course: t = " + t + ", distance = " + distance);
                // The first matching copy in loop order is returned, not necessarily the earliest
                // one.
                return (int) t;
              }
            }
          }
        }
        return -1;
      }

      public override void UpdatePlayfield(Playfield playfield){
        DateTime start_time = DateTime.Now;

        // Must be assigned before CollisionCourse or CollisionDetection are called, since both
        // read it.
        thePlayfield = playfield;
        
        // releasing all keys...
        theCurrentKeys.ReleaseKeys();

        bool fire = false;

        bool left = false;
        bool right = false;

        // Targets2 collects asteroids on a collision course; Targets1 collects chosen or
        // fire-worthy targets and the saucer.
        BotStatus status = new BotStatus();

        Sprite target = null;


        // Check if ship is present
        if (thePlayfield.ShipPresent) {
          LogOutput.LogDebug(this.ToString(), "Searching for targets");
            
          // -1 means no collision-course asteroid has been chosen; while it stays negative, the
          // target is chosen by smallest aim error instead.
          var delta_t = -1;
          // Initial large value; the stored difference is signed and is compared by magnitude.
          var lowest_diff_phi = 100.0;
            
          foreach (Asteroid asteroid in thePlayfield.Asteroids) {
            // Check if speed of the object is known
            if (asteroid.SpeedKnown) { 
              // check for collisiocn-course and tag all asteroids as either target or collision-course: 
              var t_collision_course = CollisionCourse(asteroid);
              if (t_collision_course != -1) {
                status.Targets2.Add(asteroid);
              
                // The collision-course asteroid with the smallest frame count wins, and it
                // overrides any asteroid chosen earlier by angle.
                if (t_collision_course < delta_t || delta_t < 0) {
                  LogOutput.LogDebug(this.ToString(), "Targetting asteroid on collision course");
                
                  delta_t = t_collision_course;
                  target = asteroid;

                  status.Targets1.Add(asteroid);
                }
              }
              
              var target_course = CalculatePhiAndT(asteroid, thePlayfield.ShipSprite.Position);

              if (target_course != null) {
                var phi = target_course.X;
                var t = target_course.Y;

                var asteroid_radius = BIG_ASTEROID_RADIUS;
                // Checking size of asteroid...
                if (asteroid.HitRadius == 14) {
                  asteroid_radius = SMALL_ASTEROID_RADIUS;
                }
                if (asteroid.HitRadius == 15) {
                  asteroid_radius = MEDIUM_ASTEROID_RADIUS;
                }

                var hit_ratio = 1.0;
                // sin(heading error) × distance is how far a ray along the current heading misses
                // the asteroid; dividing by the radius gives a value below 1 when the ray passes
                // through it. It is only computed for errors under π/2, otherwise it stays 1 and
                // does not fire. Example: distance 100, error 0.1 rad, miss ≈ 10, radius 32, ratio
                // ≈ 0.31, so the bot fires.
                if (Math.Abs(thePlayfield.ShipSprite.Phi-phi)<Math.PI/2) {
                  hit_ratio = Math.Abs(Math.Sin(thePlayfield.ShipSprite.Phi-phi))*(thePlayfield.ShipSprite.Position-asteroid.Position).Abs()/asteroid_radius;  
                }
                if (hit_ratio < 1.0) {
                  LogOutput.LogDebug(this.ToString(), "Target found:");
                  LogOutput.LogDebug(this.ToString(), "delta phi: " + (thePlayfield.ShipSprite.Phi - phi));
                  LogOutput.LogDebug(this.ToString(), "t: " + t);
                  LogOutput.LogDebug(this.ToString(), "Distance: " + (thePlayfield.ShipSprite.Position - asteroid.Position).Abs());
                  LogOutput.LogDebug(this.ToString(), "Ratio: " + hit_ratio);
                  
                  fire = true;
                  status.Targets1.Add(asteroid);
                }
                
                // Angle-based retargeting only happens while no collision-course asteroid has been
                // chosen.
                if (Math.Abs(thePlayfield.ShipSprite.Phi - phi) < Math.Abs(lowest_diff_phi) && delta_t < 0) {
                  LogOutput.LogDebug(this.ToString(), "Targetting asteroid");
                  lowest_diff_phi = (thePlayfield.ShipSprite.Phi - phi);
                  target = asteroid;
                }
              }
            }
          }
          // A present saucer replaces any asteroid target.
          if (thePlayfield.SaucerPresent) {
            LogOutput.LogDebug(this.ToString(), "Targetting saucer");
            
            target = thePlayfield.SaucerSprite;
            status.Targets1.Add(thePlayfield.SaucerSprite);
          }

          if (target != null) {
            var target_course = CalculatePhiAndT(target, thePlayfield.ShipSprite.Position);
            // Falls back to the direct bearing when no intercept solution exists.
            var phi = (target.Position - thePlayfield.ShipSprite.Position).Phi();
            if (target_course != null) {
              phi = target_course.X;
              var t = target_course.Y;

              // The same HitRadius mapping is applied to the saucer, so it counts as big unless
              // its HitRadius is 14 or 15.
              var asteroid_radius = BIG_ASTEROID_RADIUS;
              // Checking size of asteroid...
              if (target.HitRadius == 14) {
                asteroid_radius = SMALL_ASTEROID_RADIUS;
              }
              if (target.HitRadius == 15) {
                asteroid_radius = MEDIUM_ASTEROID_RADIUS;
              }

              var hit_ratio = 1.0;
              if (Math.Abs(thePlayfield.ShipSprite.Phi-phi)<Math.PI/2) {
                hit_ratio = Math.Abs(Math.Sin(thePlayfield.ShipSprite.Phi-phi))*(thePlayfield.ShipSprite.Position-target.Position).Abs()/asteroid_radius;  
              }
              if (hit_ratio < 1.0) {
                LogOutput.LogDebug(this.ToString(), "main target:");
                LogOutput.LogDebug(this.ToString(), "delta phi: " + (thePlayfield.ShipSprite.Phi - phi));
                LogOutput.LogDebug(this.ToString(), "t: " + t);
                LogOutput.LogDebug(this.ToString(), "Distance: " + (thePlayfield.ShipSprite.Position - target.Position).Abs());
                LogOutput.LogDebug(this.ToString(), "Ratio: " + hit_ratio);
                  
                fire = true;
              }
            }
            
            // The sign of sin(heading − desired) chooses the turn direction; when it is zero,
            // neither key is set, and both can never be set.
            if (Math.Sin(thePlayfield.ShipSprite.Phi - phi) > 0)
              left = true;
            
            if (Math.Sin(thePlayfield.ShipSprite.Phi - phi) < 0)
              right = true;
          }

          // Collision detection:
          if (CollisionDetection())
            theCurrentKeys.PushKey(KeySet.Keys.Thrust);

          // Fire is requested only when the last reported keys lack it, so Fire is not requested
          // on consecutive frames while it is still reported as held.
          if (fire && !theLastPressedKeys.IsPushed(KeySet.Keys.Fire)) {
            theCurrentKeys.PushKey(KeySet.Keys.Fire);
          }

          if (left)
            theCurrentKeys.PushKey(KeySet.Keys.Left);

          if (right)
            theCurrentKeys.PushKey(KeySet.Keys.Right);

          if (thePlayfield.ShipSprite.SpeedKnown)
            LogOutput.LogDebug(this.ToString(), "Current speed: " + thePlayfield.ShipSprite.Speed);
        }

        // Timing is logged at info level every 100th frame and at debug level otherwise.
        if(thePlayfield.FrameNumber%100==0)
          LogOutput.LogInfo(this.ToString(), "Calculationd done in  " + (DateTime.Now-start_time).TotalMilliseconds +" ms");
        else
          LogOutput.LogDebug(this.ToString(), "Calculationd done in  " + (DateTime.Now-start_time).TotalMilliseconds +" ms");
        // Keys are announced before the status, both once per call, including frames without a
        // ship.
        ChangeKeysEventArgs changeKeyEvent = new ChangeKeysEventArgs();
        changeKeyEvent.keys = theCurrentKeys.Clone();
        LogOutput.LogDebug(this.ToString(), "Demanding keys: " + changeKeyEvent.keys);
        OnChangeKeys(changeKeyEvent);

        ChangeBotStatusEventArgs botStatusEvent = new ChangeBotStatusEventArgs();
        botStatusEvent.status = status;
        OnChangeBotStatus(botStatusEvent);
      }

      /// <summary>
      /// Returns true if any of the first N_COLLISION_DETECTION asteroids overlaps the ship now, or
      /// would overlap after moving N_COLLISION_FRAME_PREDICTION frames at its known speed. It
      /// reads ShipSprite without checking for a ship, so it is only called inside the ShipPresent
      /// branch.
      /// </summary>
      private bool CollisionDetection() {
        for (var i = 0; i < Math.Min(thePlayfield.AsteroidsByDistance.Count, N_COLLISION_DETECTION); i++) {
          var asteroid = thePlayfield.AsteroidsByDistance[i];

          var asteroid_radius = BIG_ASTEROID_RADIUS;
          // Checking size of asteroid...
          if (asteroid.HitRadius == 14) {
            asteroid_radius = SMALL_ASTEROID_RADIUS;
          }
          if (asteroid.HitRadius == 15) {
            asteroid_radius = MEDIUM_ASTEROID_RADIUS;
          }

          // ad hoc feature with min distance:
          var distance = (thePlayfield.ShipSprite.Position - asteroid.Position).Abs();
          if (distance < SHIP_RADIUS + asteroid_radius)
            return true;

          if (asteroid.SpeedKnown) {
            distance = (thePlayfield.ShipSprite.Position - (asteroid.Position+asteroid.Speed*N_COLLISION_FRAME_PREDICTION)).Abs();
            if (distance < SHIP_RADIUS + asteroid_radius)
              return true;
          }
        }
        return false;
      }

      /// <summary>
      /// inputs the keys that are currently pressed
      /// </summary>
      /// <param name="keys"></param>
      public override void UpdateCurrentKeys(KeySet keys){
        // Read by the Fire check in UpdatePlayfield on the next frame.
        theLastPressedKeys = keys;
      }

      /// <summary>
      /// Used as the source name in every LogOutput call.
      /// </summary>
      public override string ToString(){
        return "Bot1Delta";
      }
    }
}
