/*
 * Names ticket states, numbered by declaration order; undefined is 0 and is the default value.
 */
namespace SolriBex.DataManagement.Enum
{
    public enum TicketStatus
    {
        undefined,
        art_review,
        done,
        team_2d,
        team_3d,
        velrelin,
        wait_for_fbx,
        wip,
        ToStart,
        TeamChecking,
        ProducerPending
    }    
}
