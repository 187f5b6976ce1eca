/*
 * Defines the database schema for the hotel layout. It creates lookup tables for amenities, bed
 * types, floors and room types, and a rooms table that points at one floor and one room type. Two
 * link tables attach amenities and counted bed types to a room. Up creates the four parent tables
 * first so the foreign keys declared later can name existing tables, then adds indexes on the
 * foreign key columns. Down drops every referencing table before the table it points at, so it
 * undoes Up without violating a constraint.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace JalteTia.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class AddHotelFoundation : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Amenities has no foreign keys, so it only needs to exist before RoomAmenities is
            // created. Its Id is an INTEGER primary key that SQLite fills in automatically on
            // insert.
            migrationBuilder.CreateTable(
                name: "Amenities",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Icon = table.Column<string>(type: "TEXT", nullable: true),
                    SortOrder = table.Column<int>(type: "INTEGER", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Amenities", x => x.Id);
                });

            // SleepCapacity is an integer kept per bed type, while RoomBedSlots below records how
            // many beds of each type a room has. Nothing in the schema ties this value to
            // Rooms.Capacity.
            migrationBuilder.CreateTable(
                name: "BedTypes",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    SleepCapacity = table.Column<int>(type: "INTEGER", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BedTypes", x => x.Id);
                });

            // Elevation is the only nullable numeric column here, so a floor row can exist with
            // just a name and a sort order.
            migrationBuilder.CreateTable(
                name: "HotelFloors",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    SortOrder = table.Column<int>(type: "INTEGER", nullable: false),
                    Elevation = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_HotelFloors", x => x.Id);
                });

            // Room types, like amenities and bed types, carry IsActive and SortOrder instead of
            // being deleted. Deleting a row here would cascade into Rooms through the foreign key
            // declared below.
            migrationBuilder.CreateTable(
                name: "RoomTypes",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Description = table.Column<string>(type: "TEXT", nullable: true),
                    SortOrder = table.Column<int>(type: "INTEGER", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RoomTypes", x => x.Id);
                });

            // Booleans are stored as INTEGER, decimals such as DefaultNightlyRate and SizeSqm as
            // TEXT, and timestamps as TEXT, matching how the SQLite provider maps those CLR types.
            // PositionX, PositionY, Width and Height are REAL, so fractional layout coordinates
            // are kept.
            migrationBuilder.CreateTable(
                name: "Rooms",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    FloorId = table.Column<int>(type: "INTEGER", nullable: false),
                    RoomTypeId = table.Column<int>(type: "INTEGER", nullable: false),
                    Number = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: true),
                    Capacity = table.Column<int>(type: "INTEGER", nullable: false),
                    SizeSqm = table.Column<decimal>(type: "TEXT", nullable: true),
                    IsAccessible = table.Column<bool>(type: "INTEGER", nullable: false),
                    DefaultNightlyRate = table.Column<decimal>(type: "TEXT", nullable: false),
                    HousekeepingStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    PositionX = table.Column<double>(type: "REAL", nullable: false),
                    PositionY = table.Column<double>(type: "REAL", nullable: false),
                    Width = table.Column<double>(type: "REAL", nullable: false),
                    Height = table.Column<double>(type: "REAL", nullable: false),
                    Shape = table.Column<int>(type: "INTEGER", nullable: false),
                    Notes = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Rooms", x => x.Id);
                    // With Cascade, deleting a floor deletes every room on it. Each of those room
                    // deletions in turn removes the room's RoomAmenities and RoomBedSlots rows
                    // through their own cascading keys.
                    table.ForeignKey(
                        name: "FK_Rooms_HotelFloors_FloorId",
                        column: x => x.FloorId,
                        principalTable: "HotelFloors",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a room type likewise removes every room of that type, together with
                    // those rooms' link rows.
                    table.ForeignKey(
                        name: "FK_Rooms_RoomTypes_RoomTypeId",
                        column: x => x.RoomTypeId,
                        principalTable: "RoomTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // RoomAmenities has no surrogate Id; each row is just a pairing of one room and one
            // amenity.
            migrationBuilder.CreateTable(
                name: "RoomAmenities",
                columns: table => new
                {
                    RoomId = table.Column<int>(type: "INTEGER", nullable: false),
                    AmenityId = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key lets a room list a given amenity once, so inserting the
                    // same RoomId and AmenityId pair a second time fails.
                    table.PrimaryKey("PK_RoomAmenities", x => new { x.RoomId, x.AmenityId });
                    table.ForeignKey(
                        name: "FK_RoomAmenities_Amenities_AmenityId",
                        column: x => x.AmenityId,
                        principalTable: "Amenities",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_RoomAmenities_Rooms_RoomId",
                        column: x => x.RoomId,
                        principalTable: "Rooms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Unlike RoomAmenities, this link table carries a payload column, Count, alongside its
            // two foreign keys.
            migrationBuilder.CreateTable(
                name: "RoomBedSlots",
                columns: table => new
                {
                    RoomId = table.Column<int>(type: "INTEGER", nullable: false),
                    BedTypeId = table.Column<int>(type: "INTEGER", nullable: false),
                    Count = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Because the key is RoomId plus BedTypeId, a room with two double beds is
                    // stored as one row with Count set to 2, not as two rows.
                    table.PrimaryKey("PK_RoomBedSlots", x => new { x.RoomId, x.BedTypeId });
                    table.ForeignKey(
                        name: "FK_RoomBedSlots_BedTypes_BedTypeId",
                        column: x => x.BedTypeId,
                        principalTable: "BedTypes",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_RoomBedSlots_Rooms_RoomId",
                        column: x => x.RoomId,
                        principalTable: "Rooms",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The composite primary keys begin with RoomId, which already serves lookups by room.
            // So only the second key column gets its own index, which supports lookups and
            // cascading deletes from the amenity side.
            migrationBuilder.CreateIndex(
                name: "IX_RoomAmenities_AmenityId",
                table: "RoomAmenities",
                column: "AmenityId");

            // The same reasoning applies here: this index covers finding and cascading from a bed
            // type to its slots.
            migrationBuilder.CreateIndex(
                name: "IX_RoomBedSlots_BedTypeId",
                table: "RoomBedSlots",
                column: "BedTypeId");

            // Rooms gets an index on each foreign key, so finding rooms by floor, or cascading a
            // floor deletion, does not scan the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_Rooms_FloorId",
                table: "Rooms",
                column: "FloorId");

            migrationBuilder.CreateIndex(
                name: "IX_Rooms_RoomTypeId",
                table: "Rooms",
                column: "RoomTypeId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The two link tables are dropped first because they reference Rooms, Amenities and
            // BedTypes. Dropping a referenced table while a referencing one remains would conflict
            // with its foreign keys.
            migrationBuilder.DropTable(
                name: "RoomAmenities");

            migrationBuilder.DropTable(
                name: "RoomBedSlots");

            // Amenities and BedTypes can go now because their only referencing tables are already
            // gone.
            migrationBuilder.DropTable(
                name: "Amenities");

            migrationBuilder.DropTable(
                name: "BedTypes");

            // Rooms is dropped after its link tables are gone and before HotelFloors and
            // RoomTypes, which it references.
            migrationBuilder.DropTable(
                name: "Rooms");

            migrationBuilder.DropTable(
                name: "HotelFloors");

            migrationBuilder.DropTable(
                name: "RoomTypes");
        }
    }
}
