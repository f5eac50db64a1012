/*
 * Opens an A/D board by trying the GenericALPLX_71, _63, _52 and _44 classes in that order. It
 * returns the first one whose constructor does not throw, and any exception along the way is
 * discarded. If none succeeds, it throws exHardware. The parameterless overload opens board 0.
 */
namespace nsNorriRix.nsHardware.SupportHW
{
    public static class GenericALPLXFactory
    {
        public static IGenericALPLX generateGenericALPLX()
        {
            return generateGenericALPLX(0);
        }

        public static IGenericALPLX generateGenericALPLX(long BoardNumber)
        {
            IGenericALPLX board;
            try
            {
                board = new GenericALPLX_71(BoardNumber);
            }
            catch
            {
                board = null;
            }

            if (board == null)
            {
                try
                {
                    board = new GenericALPLX_63(BoardNumber);
                }
                catch
                {
                    board = null;
                }
            }

            if (board == null)
            {
                try
                {
                    board = new GenericALPLX_52(BoardNumber);
                }
                catch
                {
                    board = null;
                }
            }

            if (board == null)
            {
                try
                {
                    board = new GenericALPLX_44(BoardNumber);
                }
                catch
                {
                    board = null;
                }
            }

            if (board == null)
            {
                //If we couldn't find any boards, throw an error.
                throw new exHardware("Could not find any A/D Boards");
            }
            else
            {
                return board;
            }
        }
    }
}
