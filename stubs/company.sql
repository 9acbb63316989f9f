-- Sample company data: the SQLite database that stands in for the company's ADS data.
CREATE TABLE Sales (Region TEXT, Product TEXT, Month TEXT, Amount INTEGER);
INSERT INTO Sales VALUES
 ('North', 'Apples', '2026-01', 120), ('North', 'Pears', '2026-01', 80), ('North', 'Plums', '2026-02', 40),
 ('South', 'Apples', '2026-01', 200), ('South', 'Pears', '2026-02', 60), ('South', 'Plums', '2026-02', 30),
 ('East', 'Apples', '2026-02', 90), ('East', 'Pears', '2026-01', 50), ('West', 'Plums', '2026-01', 10);
CREATE TABLE Regions (Region TEXT, Manager TEXT);
INSERT INTO Regions VALUES ('North', 'Ann'), ('South', 'Bob'), ('East', 'Cid'), ('West', 'Dee');
