using Com.Zenvelin.Internal.Event;

namespace Com.Zenvelin.Internal.Ink.ZenveLinERPPen
{
}
