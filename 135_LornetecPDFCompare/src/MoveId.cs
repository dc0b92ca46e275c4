/*
 * Splits a move identifier such as "3-1" on '-' into main 3 and sub 1. A part that does not
 * convert becomes 0, and the string must contain a '-' because the second part is read by index.
 */
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Compare
{
    public class MoveId
    {
        readonly string _moveId;

        readonly int _mainMoveId;
        public int MainMoveId => _mainMoveId;

        readonly int _subMoveId;
        public int SubMoveId => _subMoveId;

        public MoveId(string str)
        {
            _moveId = str;
            var arrayId = _moveId.Split('-');
            _mainMoveId = arrayId[0].ToInt(defaultValue: 0);
            _subMoveId = arrayId[1].ToInt(defaultValue: 0);
        }
    }
}
