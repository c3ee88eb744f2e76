/*
 * Keeps one match's players, state, scores, dictionary, start level and bricks, and mirrors them
 * to the opponent through a WebTalker. Local actions such as invite, accept, run, the send
 * methods, cancel and changeToStateError change stateM and usually call postGameToWebServer, which
 * serializes the game with writeToXmlWriter and hands the stream to the talker. Incoming GAME
 * messages are parsed into a separate Game by readFromXmlReader, and webTalker_messageSubscriber
 * merges it into this one before raising gameChangedSubmitter. The brick-sending methods set a
 * RUNNING_* state only for the length of the post and then go back to RUNNING. The player's role
 * is not stored; it is worked out each time by comparing usernameM with inviterM.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using StartLevel = WordClick.Model.WordClick.StartLevel;

namespace WordClick.Model
{
    /// <summary>
    /// One match as seen by the local player. It is kept in sync with the opponent by posting
    /// itself as a &lt;game&gt; XML element and applying incoming GAME messages whose id matches.
    /// </summary>
    public class Game
    {
        /// <summary>
        /// Marks a game that has no server id yet; reset and invite set it, and
        /// webTalker_messageSubscriber replaces it with the id from the echoed INVITING game.
        /// </summary>
        public const int NO_ID = -1;

        /// <summary>
        /// Holds the bricks for the current or last RUNNING_* post, or the ones a received message
        /// carried. sendGeneratedRow stores the caller's list itself, while sendTakenBricks and
        /// sendBricksUnselected store copies.
        /// </summary>
        List<Brick> bricksM = new List<Brick>();
        /// <summary>
        /// Set only by the full constructor, so it stays null in a Game built with the
        /// parameterless constructor, such as the parsed copies in webTalker_messageSubscriber.
        /// </summary>
        private WebTalker webTalkerM;

        public List<Brick> bricks
        {
            get
            {
                // Returns a copy, so callers cannot change the list that gets sent.
                return bricksM.ToList();
            }
        }

        public delegate void GameChangedSubmitter(Game game, bool comesFromServer);
        /// <summary>
        /// Raised either with this game or with a received copy, so subscribers must not assume the
        /// Game argument is this instance. comesFromServer is true for merged messages and false
        /// when a local post fails.
        /// </summary>
        public event GameChangedSubmitter gameChangedSubmitter;

        /// <summary>
        /// The local player's name. In a parsed copy it holds the sender's name instead, which is
        /// what the RUNNING_BRICKS_TAKEN branch compares.
        /// </summary>
        private string usernameM = "";
        public string username
        {
            get { return usernameM; }
        }



        /// <summary>
        /// Inviter is decided by comparing usernameM to inviterM. reset sets both to the inviter,
        /// and a received username attribute can change usernameM.
        /// </summary>
        public Role getMyRole()
        {
            if (usernameM == inviterM)
            {
                return Role.Inviter;
            }
            else
            {
                return Role.Invitee;
            }
        }


        /// <summary>
        /// The member names travel as text through ToString and s_stateStrToState, so any member
        /// that is added or renamed needs a matching case there, or receiving it throws.
        /// </summary>
        public enum State
        {
            IDLE,
            PUSH_INVITE,
            PUSH_INVITE_ACCEPTED,
            PUSH_INVITE_DECLINED, 
            PUSH_CANCELED,
            PUSH_FINISHED,
            INVITING,
            INVITEE_ACCEPTED,
            INVITER_ACCEPTED,
            RUNNING,
            RUNNING_LEVEL_FINISHED, 
            RUNNING_BRICK_SELECTED,
            RUNNING_BRICKS_UNSELECTED,
            RUNNING_BRICKS_TAKEN,
            RUNNING_ROW_ADDED,
            CANCELED,
            FINISHED,
            ERROR,
        };

        public enum Role
        {
            Inviter,
            Invitee,
        };

        public enum Invitee
        {
            ANYONE,
            MYSELF
        };

        /// <summary>
        /// Written as the id attribute in every post; NO_ID goes out as "-1".
        /// </summary>
        private int idM = NO_ID;
        public int id
        {
            get { return idM; }
            set { idM = value; }
        }

        /// <summary>
        /// The text form of stateM for storage. The setter throws on a name that s_stateStrToState
        /// does not know.
        /// </summary>
        public string stateDb
        {
            get
            {
                return stateM.ToString();
            }
            set
            {
                stateM = s_stateStrToState(value);
            }
        }





        private State stateM = State.IDLE;
        public State state
        {
            get { return stateM; }
            set { stateM = value; }
        }

        /// <summary>
        /// Has no initializer, so it stays null until reset or the setter runs; getMyRole compares
        /// usernameM with it.
        /// </summary>
        private string inviterM;
        public string inviter
        {
            get { return inviterM; }
            set { inviterM = value; }
        }

        private string inviteeM;
        public string invitee
        {
            get { return inviteeM; }
            set { inviteeM = value; }
        }

        private int inviterScoreM;
        public int inviterScore
        {
            get { return inviterScoreM; }
            set { inviterScoreM = value; }
        }


        private int inviteeScoreM;
        public int inviteeScore
        {
            get { return inviteeScoreM; }
            set { inviteeScoreM = value; }
        }

        private string dictionaryNameM = "";
        public string dictionaryName
        {
            get { return dictionaryNameM; }
            set { dictionaryNameM = value; }
        }


        /// <summary>
        /// Medium is both the default and the fallback for an unknown level string.
        /// </summary>
        private StartLevel startLevelM = StartLevel.Medium;

        /// <summary>
        /// The text form of startLevelM; an unknown value falls back to Medium rather than
        /// throwing.
        /// </summary>
        public string startLevelDb
        {
            get
            {
                return startLevelM.ToString();
            }
            set
            {
                startLevelM = s_startLevelStrTostartLevel(value);
            }
        }


        public StartLevel startLevel
        {
            get { return startLevelM; }
            set { startLevelM = value; }
        }


        /// <summary>
        /// Replaced by the constructor argument and sent only in INVITING posts.
        /// </summary>
        string versionM = "1.0.0.0";
        public string version
        {
            get { return versionM; }
            set { versionM = value; }
        }

        /// <summary>
        /// Shown text for a cancel or an error. It is written only in CANCELED and ERROR posts.
        /// </summary>
        string messageM = "";
        public string message
        {
            get { return messageM; }
            set { messageM = value; }
        }

        /// <summary>
        /// Not part of the XML that this class writes or reads.
        /// </summary>
        public DateTime dateTime
        {
            get;
            set;
        }

        /// <summary>
        /// Sent as the wct attribute, and only in INVITING posts.
        /// </summary>
        string wcTypeM = "void";
        public string wcType
        {
            get { return wcTypeM; }
            set { wcTypeM = value; }
        }
        
        /// <summary>
        /// Builds a game with no talker and no message subscription, as used for parsing received
        /// XML.
        /// </summary>
        public Game()
        {
            // Keeps the event non-null. Raising a field-like event that has no handlers throws
            // NullReferenceException, so this empty handler makes the unguarded
            // gameChangedSubmitter calls always safe to run.
            gameChangedSubmitter += new GameChangedSubmitter(gameChangedSubscriber);
        }

        /// <summary>
        /// The local user is taken to be the inviter. The id goes back to NO_ID until the server
        /// echoes an INVITING game.
        /// </summary>
        public void reset(string inviter, string invitee, string dictionaryName, StartLevel startLevel)
        {
            // Scores, bricks, version and wct are left as they are, so they carry over into the
            // next match unless they are set again.
            idM = NO_ID;
            stateM = State.IDLE;
            usernameM = this.inviterM = inviter;
            this.inviteeM = invitee;
            this.dictionaryNameM = dictionaryName;
            this.startLevelM = startLevel;
            messageM = "";
        }
        /// <summary>
        /// Subscribes to webTalker messages. Nothing here unsubscribes, so the talker keeps this
        /// game reachable.
        /// </summary>
        public Game(string inviter, string invitee, string dictionaryName, StartLevel startLevel, WebTalker webTalker, string version, string wcType)
        {
            reset(inviter, invitee, dictionaryName, startLevel);
            this.webTalkerM = webTalker;
            gameChangedSubmitter += new GameChangedSubmitter(gameChangedSubscriber);
            // Every GAME message from the talker reaches this game; the handler filters them by
            // id.
            webTalkerM.messageSubmitterM += new WebTalker.MessageSubmitter(webTalker_messageSubscriber);
            // Assigned after reset, which does not touch versionM.
            versionM = version;
            this.wcTypeM = wcType;
        }

        /// <summary>
        /// Throws on any unknown state string, so a server state this client does not know aborts
        /// readFromXmlReader.
        /// </summary>
        private static State s_stateStrToState(string str)
        {
            // The default case throws, so this initial value is never returned for unknown text.
            State result=State.IDLE;
            switch (str)
            {
                case "INVITING":
                    result = State.INVITING;
                    break;
                case "CANCELED":
                    result = State.CANCELED;
                    break;
                case "ERROR":
                    result = State.ERROR;
                    break;
                case "FINISHED":
                    result = State.FINISHED;
                    break;
                case "IDLE":
                    result = State.IDLE;
                    break;
                case "INVITEE_ACCEPTED":
                    result = State.INVITEE_ACCEPTED;
                    break;
                case "INVITER_ACCEPTED":
                    result = State.INVITER_ACCEPTED;
                    break;
                case "RUNNING":
                    result = State.RUNNING;
                    break;
                case "RUNNING_BRICK_SELECTED":
                    result = State.RUNNING_BRICK_SELECTED;
                    break;
                case "RUNNING_BRICKS_UNSELECTED":
                    result = State.RUNNING_BRICKS_UNSELECTED;
                    break;
                case "RUNNING_BRICKS_TAKEN":
                    result = State.RUNNING_BRICKS_TAKEN;
                    break;
                case "RUNNING_LEVEL_FINISHED":
                    result = State.RUNNING_LEVEL_FINISHED;
                    break;
                case "RUNNING_ROW_ADDED":
                    result = State.RUNNING_ROW_ADDED;
                    break;
                case "PUSH_INVITE":
                    result = State.PUSH_INVITE;
                    break;
                case "PUSH_INVITE_ACCEPTED":
                    result = State.PUSH_INVITE_ACCEPTED;
                    break;
                case "PUSH_INVITE_DECLINED":
                    result = State.PUSH_INVITE_DECLINED;
                    break;
                case "PUSH_CANCELED":
                    result = State.PUSH_CANCELED;
                    break;
                case "PUSH_FINISHED":
                    result = State.PUSH_FINISHED;
                    break;
                default:
                    throw new Exception("s_stateStrToState()");
            }
            return result;
        }

        /// <summary>
        /// An unknown level string falls back to Medium.
        /// </summary>
        private static StartLevel s_startLevelStrTostartLevel(string str)
        {
            StartLevel result = StartLevel.Medium;
            switch (str)
            {
                case "Easy":
                    result = StartLevel.Easy;
                    break;
                case "Medium":
                    result = StartLevel.Medium;
                    break;
                case "Hard":
                    result = StartLevel.Hard;
                    break;
            }
            return result;
        }


        /// <summary>
        /// Which attributes are written depends on the state. The receiver keeps its own values for
        /// anything left out. Bricks are written only in the RUNNING_* states that carry them.
        /// </summary>
        public void writeToXmlWriter(XmlWriter xmlWriter)
        {

            xmlWriter.WriteStartElement("game");
            // id and state are written in every state. An invite, for example, starts as <game
            // id="-1" state="INVITING" ...>.
            xmlWriter.WriteAttributeString("id", id.ToString());
            xmlWriter.WriteAttributeString("state", stateM.ToString());

            // IDLE, RUNNING, RUNNING_LEVEL_FINISHED and the PUSH_* states fall through with no
            // case, so they send only id and state.
            switch (stateM)
            {
                case State.INVITING:
                    xmlWriter.WriteAttributeString("username", usernameM);
                    xmlWriter.WriteAttributeString("inviter", inviterM);
                    xmlWriter.WriteAttributeString("invitee", inviteeM);
                    xmlWriter.WriteAttributeString("dictionaryName", dictionaryNameM);
                    xmlWriter.WriteAttributeString("startLevel", startLevelM.ToString());
                    xmlWriter.WriteAttributeString("version", versionM);
                    xmlWriter.WriteAttributeString("wct", wcTypeM);
                    break;
                case State.INVITEE_ACCEPTED:
                case State.INVITER_ACCEPTED:
                    xmlWriter.WriteAttributeString("username", usernameM);
                    xmlWriter.WriteAttributeString("inviter", inviterM);
                    xmlWriter.WriteAttributeString("invitee", inviteeM);
                    break;
                case State.CANCELED:
                case State.ERROR:
                    xmlWriter.WriteAttributeString("username", usernameM);
                    xmlWriter.WriteAttributeString("inviter", inviterM);
                    xmlWriter.WriteAttributeString("invitee", inviteeM);
                    xmlWriter.WriteAttributeString("message", messageM);
                    break;
                // Carries no username, and the receiving FINISHED branch copies both scores
                // without looking at the sender.
                case State.FINISHED:
                    xmlWriter.WriteAttributeString("inviterScore", inviterScoreM.ToString());
                    xmlWriter.WriteAttributeString("inviteeScore", inviteeScoreM.ToString());
                    break;
                // The only state that sends both scores together with the bricks, so the opponent
                // learns the new total along with the taken bricks.
                case State.RUNNING_BRICKS_TAKEN:
                    xmlWriter.WriteAttributeString("username", usernameM);
                    xmlWriter.WriteAttributeString("inviter", inviterM);
                    xmlWriter.WriteAttributeString("invitee", inviteeM);
                    xmlWriter.WriteAttributeString("inviterScore", inviterScoreM.ToString());
                    xmlWriter.WriteAttributeString("inviteeScore", inviteeScoreM.ToString());
                    foreach (var brick in bricksM)
                    {
                        brick.writeToXmlWriter(xmlWriter);
                    }
                    break;
                case State.RUNNING_BRICK_SELECTED:
                case State.RUNNING_BRICKS_UNSELECTED:
                case State.RUNNING_ROW_ADDED:
                    xmlWriter.WriteAttributeString("username", usernameM);
                    xmlWriter.WriteAttributeString("inviter", inviterM);
                    xmlWriter.WriteAttributeString("invitee", inviteeM);
                    foreach (var brick in bricksM)
                    {
                        brick.writeToXmlWriter(xmlWriter);
                    }
                    break;
            }
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Attributes that are missing leave the fields unchanged, except wct, which resets to
        /// "void". Bricks are read after the game element's attributes, and only in brick-carrying
        /// states.
        /// </summary>
        public void readFromXmlReader(XmlReader xmlReader)
        {
            // If no game element follows, no field changes, but the brick check below still runs
            // against the existing stateM.
            if (xmlReader.ReadToFollowing("game"))
            {
                if (xmlReader.MoveToAttribute("id"))
                {
                    // Convert.ToInt32 throws FormatException on non-numeric text; attributes read
                    // before that point keep their new values.
                    idM = Convert.ToInt32(xmlReader.Value);
                }
                if (xmlReader.MoveToAttribute("state"))
                {
                    // An unknown state throws here after idM has already been updated.
                    stateM = s_stateStrToState(xmlReader.Value);
                }
                if (xmlReader.MoveToAttribute("inviter"))
                {
                    inviterM = xmlReader.Value;
                }
                if (xmlReader.MoveToAttribute("invitee"))
                {
                    inviteeM = xmlReader.Value;
                }
                if (xmlReader.MoveToAttribute("username"))
                {
                    usernameM = xmlReader.Value;
                }
                if (xmlReader.MoveToAttribute("inviterScore"))
                {
                    inviterScoreM = Convert.ToInt32(xmlReader.Value);
                }

                if (xmlReader.MoveToAttribute("inviteeScore"))
                {
                    inviteeScoreM = Convert.ToInt32(xmlReader.Value);
                }
                if (xmlReader.MoveToAttribute("dictionaryName"))
                {
                    dictionaryNameM = xmlReader.Value;
                }
                if (xmlReader.MoveToAttribute("startLevel"))
                {
                    startLevelM = s_startLevelStrTostartLevel(xmlReader.Value);
                }
                if (xmlReader.MoveToAttribute("version"))
                {
                    versionM = xmlReader.Value;
                }
                
                if (xmlReader.MoveToAttribute("message"))
                {
                    messageM = xmlReader.Value;
                }

                wcTypeM = "void";
                if (xmlReader.MoveToAttribute("wct"))
                {
                    wcTypeM = xmlReader.Value;
                }
            }
            // Only these four states carry brick elements, which matches the cases in
            // writeToXmlWriter that write them.
            if (stateM == State.RUNNING_ROW_ADDED ||
                stateM == State.RUNNING_BRICKS_TAKEN ||
                stateM == State.RUNNING_BRICK_SELECTED ||
                stateM == State.RUNNING_BRICKS_UNSELECTED)
            {
                bricksM.Clear();
                // A new Brick is needed for every read, because adding the same instance again
                // would leave every list entry pointing at one object.
                var brick = new Brick(Brick.Type.CHAR, 'A', Brick.NO_SCORE, Brick.NO_ID);
                while (brick.readFromXmlReader(xmlReader))
                {
                    bricksM.Add(brick);
                    brick = new Brick(Brick.Type.CHAR, 'A', Brick.NO_SCORE, Brick.NO_ID);
                }
            }
        }

        /// <summary>
        /// Any exception while writing or posting turns the game into ERROR and raises the change
        /// event with comesFromServer false.
        /// </summary>
        private void postGameToWebServer(bool async)
        {
            // The stream is disposed when this method returns, including after an async post.
            using (var ms = new MemoryStream())
            {
                try
                {
                    // The writer comes from the talker and is finished by it before the filled
                    // stream is posted, so writeToXmlWriter only adds the game element.
                    XmlWriter xmlWriter = webTalkerM.beginXmlWriter(ms);
                    writeToXmlWriter(xmlWriter);
                    webTalkerM.endXmlWriter(xmlWriter);
                    webTalkerM.postToGameXml(ms, async);
                }
                catch (Exception error)
                {
                    // The state becomes ERROR before the event is raised, so a later
                    // changeToStateError call sees ERROR and does nothing.
                    messageM = error.Message;
                    stateM = State.ERROR;
                    gameChangedSubmitter(this, false);
                };
            }
        }

        private void postGameToWebServer()
        {
            // Every caller in this class posts asynchronously.
            postGameToWebServer(true);
        }


        public void invite()
        {
            // A fresh reset leaves the game IDLE, so a second invite on the same game throws until
            // reset runs again.
            if (stateM != State.IDLE)
            {
                throw new Exception("invite()");
            }
            else
            {
                // Clearing the id lets webTalker_messageSubscriber take the id from the echoed
                // INVITING game.
                idM = NO_ID;

                stateM = State.INVITING;

                postGameToWebServer();
            }
        }


        /// <summary>
        /// Inviter goes INVITEE_ACCEPTED to INVITER_ACCEPTED, and invitee goes INVITING to
        /// INVITEE_ACCEPTED. The game is posted even when no transition happened.
        /// </summary>
        internal void accept()
        {
            // An accept that does not match the role's expected state still posts the current
            // state unchanged.
            if (getMyRole() == Role.Inviter)
            {
                if (state == State.INVITEE_ACCEPTED)
                {
                    stateM = State.INVITER_ACCEPTED;
                }
            }
            else
            {
                if (state == State.INVITING)
                {
                    stateM = State.INVITEE_ACCEPTED;
                }
            }
            postGameToWebServer();
        }

        /// <summary>
        /// Only the invitee moves INVITER_ACCEPTED to RUNNING, so only one side starts the match.
        /// </summary>
        internal void run()
        {
            // The inviter does nothing here and waits for the invitee's RUNNING message, which the
            // handler applies.
            if (state == State.INVITER_ACCEPTED)
            {
                if (getMyRole() == Role.Invitee)
                {
                    stateM = State.RUNNING;
                    postGameToWebServer();
                }
            }
        }

        internal void webTalker_messageSubscriber(WebTalker.MessageType messageType, XmlReader xmlReader)
        {
            switch (messageType)
            {
                case WebTalker.MessageType.GAME:
                    // The copy has no talker and no subscription; it only holds the parsed values
                    // for comparison.
                    Game game = new Game();
                    game.readFromXmlReader(xmlReader);
                    // Before the server assigns an id, only an INVITING game that names this player
                    // is accepted, and it takes the server id.
                    if (idM == NO_ID)
                    {
                        // Both this game and the incoming one must be INVITING, and either name
                        // may match, so the echo of one's own invite and an invitation addressed
                        // to this player are both accepted.
                        if (game.stateM == State.INVITING && stateM == State.INVITING
                            && (game.inviter == usernameM || game.invitee == usernameM))
                        {
                            idM = game.id;
                            inviterM = game.inviter;
                            inviteeM = game.invitee;
                            stateM = State.INVITING;
                            gameChangedSubmitter(this, true);
                        }
                    }
                    else
                    {
                        // Messages for any other id are ignored.
                        if (idM == game.id)
                        {
                            // For several states, the received game itself is passed to
                            // subscribers rather than this one, so their bricks and scores reach
                            // the UI, and a cancel or error is not lost when a row being sent
                            // resets this game's state meanwhile.
                            switch (game.state)
                            {
                                // Both sides copy the scores, but only the invitee raises the
                                // event. The local stateM is not changed to FINISHED here.
                                case State.FINISHED:
                                    inviteeScoreM = game.inviteeScoreM;
                                    inviterScoreM = game.inviterScoreM;
                                    if (getMyRole() == Role.Invitee)
                                    {
                                        gameChangedSubmitter(game, true);
                                    }
                                    break;
                                case State.RUNNING_LEVEL_FINISHED:
                                    if (getMyRole() == Role.Invitee)
                                    {
                                        gameChangedSubmitter(game, true);
                                    }
                                    break;
                                // The invitee takes the dictionary and start level from the
                                // invitation here, because reset filled them from its own
                                // arguments.
                                case State.INVITING://For opponent answer on invitation
                                    inviterM = game.inviter;
                                    inviteeM = game.invitee;
                                    stateM = State.INVITING;
                                    dictionaryNameM = game.dictionaryNameM;
                                    startLevelM = game.startLevelM;
                                    gameChangedSubmitter(this, true);
                                    break;
                                case State.INVITEE_ACCEPTED:
                                    stateM = State.INVITEE_ACCEPTED;
                                    gameChangedSubmitter(this, true);
                                    break;
                                case State.INVITER_ACCEPTED:
                                    stateM = State.INVITER_ACCEPTED;
                                    gameChangedSubmitter(this, true);
                                    break;
                                // Example: the invitee posts RUNNING from INVITER_ACCEPTED and is
                                // already RUNNING when its own echo arrives, so the echo is
                                // ignored; the inviter is still INVITER_ACCEPTED and moves to
                                // RUNNING.
                                case State.RUNNING:
                                    if ((getMyRole() == Role.Inviter && stateM == State.INVITER_ACCEPTED) ||
                                        (getMyRole() == Role.Invitee && stateM == State.INVITEE_ACCEPTED))
                                    {   
                                        stateM = State.RUNNING;
                                        gameChangedSubmitter(this, true);
                                    }
                                    break;
                                case State.CANCELED:
                                    // cancel sets CANCELED before it posts, so the echo of one's
                                    // own cancel is ignored here and the event is raised only
                                    // once.
                                    if (stateM != State.CANCELED)
                                    {
                                        messageM = game.messageM;
                                        stateM = State.CANCELED;
                                        gameChangedSubmitter(game, true);
                                    }
                                    break;
                                case State.ERROR:
                                    // Same guard as CANCELED: an error this side posted itself is
                                    // not raised a second time.
                                    if (stateM != State.ERROR)
                                    {
                                        messageM = game.messageM;
                                        stateM = State.ERROR;
                                        gameChangedSubmitter(game, true);
                                    }
                                    break;
                                case State.RUNNING_BRICK_SELECTED:
                                // Selection changes are forwarded as they are, with no change to
                                // local state or fields.
                                case State.RUNNING_BRICKS_UNSELECTED:
                                    gameChangedSubmitter(game, true);
                                    break;
                                case State.RUNNING_BRICKS_TAKEN:
                                    // Only the opponent's score is copied from the opponent's
                                    // move, so a stale echo cannot overwrite the local player's
                                    // own score. The names are copied so that getMyRole on the
                                    // received game reads correctly.
                                    if (game.usernameM != usernameM)
                                    {
                                        game.inviteeM = inviteeM;
                                        game.inviterM = inviterM;
                                        if (getMyRole() == Role.Inviter)
                                        {
                                            inviteeScoreM = game.inviteeScoreM;
                                        }
                                        else
                                        {
                                            inviterScoreM = game.inviterScoreM;
                                        }
                                    }
                                    gameChangedSubmitter(game, true);
                                    break;
                                case State.RUNNING_ROW_ADDED:
                                    // The generated row travels in the received game's bricks;
                                    // this game's bricksM is left unchanged.
                                    gameChangedSubmitter(game, true);
                                    break;
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Intentionally empty; it exists only so the event always has a handler.
        /// </summary>
        private void gameChangedSubscriber(Game game, bool comesFromServer)
        {

        }

        public string getRemoteUserName()
        {
            // Example: with inviter "ann" and invitee "bo", a game whose usernameM is "ann"
            // returns "bo".
            if (getMyRole() == Role.Inviter)
            {
                return inviteeM;
            }
            else
            {
                return inviterM;
            }
        }
        public string getMyUserName()
        {
            return usernameM;
        }

        /// <summary>
        /// Posts the cancel only when the server has assigned an id. Before that, it is only a
        /// local change.
        /// </summary>
        public void cancel()
        {
            // Calling cancel again does nothing, so the cancel is posted at most once.
            if (stateM != State.CANCELED)
            {
                this.stateM = State.CANCELED;
                if (idM != NO_ID)
                {
                    // Phrased for the receiver, since the opponent copies messageM from the
                    // CANCELED post.
                    messageM = "Game was canceled\r\nby opponent.";
                    postGameToWebServer();
                }
            }
        }
        /// <summary>
        /// Has no effect.
        /// </summary>
        public void trace(string prefix)
        {
        }

        /// <summary>
        /// The state is RUNNING_* only while posting, so the attributes and bricks get written, and
        /// then it goes back to RUNNING. An async post is assumed to have serialized by then, since
        /// the stream is written before postToGameXml.
        /// </summary>
        internal void sendGeneratedRow(List<Brick> bricks)
        {
            // The caller's list is stored directly, so any later change the caller makes to it
            // also changes bricksM.
            this.bricksM = bricks;
            stateM = State.RUNNING_ROW_ADDED;
            postGameToWebServer();
            stateM = State.RUNNING;
        }

        internal void sendSelectedBrick(Brick brick)
        {
            // Clear acts on whatever list bricksM refers to; after sendGeneratedRow, that is the
            // caller's row list.
            bricksM.Clear();
            bricksM.Add(brick);
            stateM = State.RUNNING_BRICK_SELECTED;
            postGameToWebServer();
            stateM = State.RUNNING;

        }

        internal void changeToStateError(string error, bool comesFromRemoteHost)
        {
            // Only the first error is kept; a later call while the game is in ERROR changes
            // nothing.
            if (stateM != State.ERROR)
            {
                this.stateM = State.ERROR;
                messageM = error;
                // Errors are not posted for remote errors, games with no id, or solo games with
                // "--MYSELF--".
                if (!comesFromRemoteHost && idM != NO_ID && getRemoteUserName() != "--MYSELF--")
                {
                    // Example: "Timeout" is posted as "Opponent error:\r\nTimeout", and the local
                    // messageM keeps that prefixed text as well.
                    messageM = "Opponent error:\r\n" + error;
                    postGameToWebServer();
                }
            }
        }

        internal void sendTakenBricks(List<Brick> bricks, int newTotalScore)
        {
            // Copied, so the caller can change its list afterwards without changing what is kept
            // here.
            this.bricksM = bricks.ToList();
            // Only the local player's own score is set; the opponent's score comes in through
            // RUNNING_BRICKS_TAKEN messages.
            if (getMyRole() == Role.Inviter)
            {
                inviterScoreM = newTotalScore;
            }
            else
            {
                inviteeScoreM = newTotalScore;
            }
            stateM = State.RUNNING_BRICKS_TAKEN;
            postGameToWebServer();
            stateM = State.RUNNING;

        }

        internal void sendFinished(int score)
        {
            // Unlike the brick methods, it leaves the state FINISHED after posting.
            this.stateM = State.FINISHED;
            // In a solo game the inviter score is set from the argument. Otherwise the current
            // scores are sent as they are.
            if (inviteeM == "--MYSELF--")
            {
                this.inviterScoreM = score;
            }
            postGameToWebServer();
        }


        internal void sendLevelFinished()
        {
            // Stays in RUNNING_LEVEL_FINISHED after the post; nothing here changes it back to
            // RUNNING.
            this.stateM = State.RUNNING_LEVEL_FINISHED;
            postGameToWebServer();
        }

        internal void sendBricksUnselected(List<Brick> bricks)
        {
            // Copied like in sendTakenBricks, then sent as a RUNNING_BRICKS_UNSELECTED post before
            // the state goes back to RUNNING.
            this.bricksM = bricks.ToList();
            stateM = State.RUNNING_BRICKS_UNSELECTED;
            postGameToWebServer();
            stateM = State.RUNNING;

        }


        internal int getOpponentScore()
        {
            // Example: for the inviter with inviteeScore 40 this returns 40, and getMyScore
            // returns inviterScore.
            if (getMyRole() == Role.Inviter)
            {
                return inviteeScore;
            }
            else
            {
                return inviterScore;
            }
        }

        internal int getMyScore()
        {
            if (getMyRole() == Role.Inviter)
            {
                return this.inviterScore;
            }
            else
            {
                return this.inviteeScore;
            }
        }

    }
}
