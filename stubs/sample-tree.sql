-- A small sample tree for the start (see README): sqlite3 tree.db < stubs/sample-tree.sql, run at the root.
.read stubs/tree.sql

INSERT INTO Person VALUES
	(1, 'Smith', 'John', 'M', NULL),
	(2, ' Smith ', 'John', 'M', NULL),   -- duplicate of 1 once trimmed (other)
	(3, 'Smith', 'John', 'M', NULL),     -- near miss: another birth date
	(4, 'Brown', 'Ann', 'F', 'S-4'),
	(5, 'Brown', 'Ann', 'F', NULL),      -- duplicate of 4 (sync)
	(6, 'Brown', 'Ann', 'F', NULL),      -- near miss: one more fact
	(7, 'Jones', 'Mary', 'F', NULL);

INSERT INTO Fact VALUES
	(10, 1, 'Birth', '1900', 'London', 1, NULL),
	(11, 1, 'Death', '1975', 'Leeds', 1, NULL),
	(12, 2, 'Birth', '1900', 'London', 1, NULL),
	(13, 2, 'Death', '1975', 'Leeds', 1, NULL),
	(14, 3, 'Birth', '1901', 'London', 1, NULL),
	(15, 3, 'Death', '1975', 'Leeds', 1, NULL),
	(16, 4, 'Birth', '1880', 'York', 1, 'S-16'),
	(17, 5, 'Birth', '1880', 'York', 1, NULL),
	(18, 6, 'Birth', '1880', 'York', 1, NULL),
	(19, 6, 'Burial', '1950', 'York', 1, NULL),
	(20, 7, 'Birth', '1902', 'Hull', 1, NULL),
	(21, 7, 'Birth', '1902', 'Hull', 0, NULL),       -- duplicate of 20 (other)
	(22, 7, 'Residence', '1930', 'Hull', 1, 'S-22'),
	(23, 7, 'Residence', '1930', 'Hull', 0, NULL),   -- duplicate of 22 (sync)
	(24, 7, 'Residence', '1931', 'Hull', 0, NULL);   -- near miss

INSERT INTO Source VALUES
	(30, 'Census 1901', 'p. 4', NULL),
	(31, 'Census 1901', 'p. 4', NULL),               -- duplicate of 30 (other)
	(32, 'Census 1901', 'p. 5', NULL),               -- near miss
	(33, 'Parish register', 'p. 12', 'S-33'),
	(34, 'Parish register', 'p. 12', NULL),          -- duplicates of 33 (sync)
	(35, 'Parish register', 'p. 12', NULL);

INSERT INTO Relationships VALUES
	(40, 1, 7, 1, 0),
	(41, 2, 7, 1, 0);

INSERT INTO Media VALUES (50, 'john-smith.jpg'), (51, 'census.jpg'), (52, 'wedding.jpg'), (53, 'residence.jpg');

INSERT INTO MediaLink VALUES
	(50, 'Person', 2),
	(51, 'Source', 31),
	(52, 'Relationships', 41),
	(53, 'Fact', 23);
